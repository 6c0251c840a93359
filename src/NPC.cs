/*
 * Builds a character whose dialogue lines, replies to given items and decidable flag are chosen in
 * the constructor from its name string. Decisions and Dialogues read and change its public fields:
 * sentences drives the conversation, Inventory receives given items, and hasBeenThreatened
 * controls the threaten option.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace QuameRio
{
    public class NPC
    {
        public Texture2D sprite;
        public Vector2 position;
        public readonly string name;
        public readonly string displayName;
        /// <summary>
        /// This is set only for the seven names tested below; any other name leaves it null. The
        /// list itself can still grow, as it does when a threat in Decisions appends a reply.
        /// </summary>
        public readonly List<string> sentences;
        /// <summary>
        /// Entries are read by index in Dialogues.Draw: 0 after a mouse, 1 after a gem, 2 after a
        /// potion. Names with no branch below, such as the stones, keep null.
        /// </summary>
        public readonly List<string> afterGivingItem;
        public bool displayItemText;
        public bool decidable;
        public Item item;
        public bool hasBeenThreatened;
        /// <summary>
        /// Items handed over by Decisions.GetItem are appended here; the last one decides which
        /// reply is shown.
        /// </summary>
        public List<Item> Inventory;

        /// <summary>
        /// The rectangle is sized to the sprite, and Dialogue.DrawText uses its height to lift the
        /// text box.
        /// </summary>
        public Rectangle Placement { get { return new Rectangle((int)position.X, (int)position.Y, sprite.Width, sprite.Height); } }

        public NPC(string name, string displayName, Texture2D texture, Vector2 pos, bool _decidable = true, Item _item = null)
        {
            this.name = name;
            this.displayName = displayName;
            sprite = texture;
            position = pos;
            decidable = _decidable;
            item = _item;
            hasBeenThreatened = false;
            Inventory = new List<Item>();

            // These are separate ifs rather than else-if, but the names are distinct, so at most
            // one branch matches.
            if (name.Equals("boy"))
            {
                sentences = new List<string> {"I'm not gonna let you pass!", "You gotta give me something first!", "I want ONE MILLION gold coins!", "Otherwise I'll STAB you!"};
            }
            if (name.Equals("snakeCharmer"))
            {
                sentences = new List<string> {"I would let you pass if I could.", "But sadly, Snakey here", "is a bit too hungry", "to listen to me."};
            }
            if (name.Equals("narrator"))
            {
                sentences = new List<string> {"You collect a ", "You give the ", "to the ", "WHICH ITEM?",};
            }
            if (name.Equals("witch"))
            {
                sentences = new List<string> {"Hehehe!", "If you give me a gem", "you get a potion!"};
            }
            if (name.Equals("stone1"))
            {
                sentences = new List<string> {"You found a small gem!"};
            }
            if (name.Equals("snake"))
            {
                sentences = new List<string> {"Hisssss!"};
            }
            if (name.Equals("stone2"))
            {
                sentences = new List<string> {};
            }

            // The stones are never decidable; everyone else keeps the _decidable argument.
            if (name.Equals("stone1") || name.Equals("stone2"))
            {
                decidable = false;
            }
            else
            {
                decidable = _decidable;
            }

            if (name.Equals("boy"))
            {
                afterGivingItem = new List<string> {"WAAAH! GET THIS AWAY FROM ME! HELP!", "Ooh, is that a shiny gem? Thank you!", "A growth potion! I will finally be tall! Thank you!" };
            }
            else if (name.Equals("witch"))
            {
                afterGivingItem = new List<string> {"Ehehehehe! A new ingredient for my potions!","So, you want to buy this potion? Here!","You don't like my potion? Ungrateful idiot!"};
            }
            else if (name.Equals("snakeCharmer"))
            {
                afterGivingItem = new List<string> {"Thank you for feeding Snakey!", "I am not sure what to do with that...", "A potion? I'm not sure I need that..."};
            }
            else if (name.Equals("snake"))
            {
                afterGivingItem = new List<string> {"*chew*", "HISSSSSSSSS!", "HISSSSSSSSS!"};
            }
        }
        

    }
}
