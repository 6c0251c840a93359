/*
 * Draws the hero's home texture stretched into a fixed 400 by 400 square at its position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace QuameRio
{
    class HerosHome
    {
        public Texture2D texture;
        public Vector2 position;
        
        public Rectangle Placement
        {
            // The rectangle is rebuilt on every read, so changing position moves the square; the
            // texture's own size is ignored.
            get { return new Rectangle((int)position.X, (int)position.Y, 400, 400); }
        }
        
        
        public HerosHome(Texture2D _texture, Vector2 _position)
        {
            texture = _texture;
            position = _position;

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, Placement, Color.White);
        }
    }
}
