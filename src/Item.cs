/*
 * Represents an item lying on the map until it is picked up; its Placement rectangle follows its
 * position and the full texture size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

//Class for items such as gems or the mouse
namespace QuameRio
{
    public class Item
    {
        public Texture2D texture;
        public Texture2D tinyTexture;
        /// <summary>
        /// The constructor always overwrites this default with _name.
        /// </summary>
        public string name = "Placeholder for testing";
        public bool isPickedUp;
        public Vector2 position;

        public Rectangle Placement { get { return new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height); } }

        public Item(Texture2D _texture, Texture2D tiny, Vector2 _position, string _name, bool pickedUp = false)
        {
            tinyTexture = tiny;
            texture = _texture;
            position = _position;
            name = _name;
            isPickedUp = pickedUp;
        }
//Instead of being picked up, Items are hidden (outside of map)
        public void DrawOnMap(SpriteBatch spriteBatch)
        {
            // Picked-up items are not drawn; instead each call moves them to (-1000, 1000), so
            // their Placement no longer covers the spot where they lay.
            if (!isPickedUp)
            {
                spriteBatch.Draw(texture, Placement, Color.White);
            }
            else
            {
                position = new Vector2(-1000, 1000);
            }
        }

    }
}
