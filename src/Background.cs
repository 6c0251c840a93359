/*
 * Holds one background tile: the texture, the rectangle it is drawn into and a private walkable
 * flag, all set once by the constructor.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace QuameRio
{
    public class Background
    {
        public Texture2D texture;
        private bool walkable;
        
        public Rectangle Placement;

        public Background(Texture2D _texture, bool _walkable, Rectangle _placement)
        {
            texture = _texture;
            walkable = _walkable;
            Placement = _placement;
        }
    }
}
