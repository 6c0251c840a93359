/*
 * Builds a view transform that keeps the hero's point near screen centre; FollowPlayer must be
 * called again after the hero moves.
 */
using System;
using Microsoft.Xna.Framework;


namespace QuameRio
{
    public class Camera
    {
        public Matrix Transformation { get; set; }

        public void FollowPlayer(Hero hero)
        {
            // Example with an 800 by 600 screen and the hero at (300, 200): the first translation
            // moves (350, 250) to the origin, and the second moves it to (400, 300).
            var translationMatrix1 = Matrix.CreateTranslation(-hero.position.X - 50,
                -hero.position.Y - 50, 0);
            var translationMatrix2 = Matrix.CreateTranslation(Game1.SCREENWIDTH / 2, Game1.SCREENHEIGHT / 2, 0);

            Transformation = translationMatrix1 * translationMatrix2;
        }
        public void PrintInformation()
        {
            Console.WriteLine("Height: " + Game1.SCREENHEIGHT + "Width: " + Game1.SCREENWIDTH);
            Console.WriteLine("transMatX: "+Transformation.M11);
        }
    }

}
