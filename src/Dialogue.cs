/*
 * Draws a text box above an NPC and, once its sentence index has passed the last sentence, the
 * numbered option list; DrawDecisionBox instead lists the hero's items when given a nonzero state.
 * The index and exit index are private and start at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

// Class for the dialogues with a decision possible
namespace QuameRio
{
    class Dialogue
    {
        private KeyboardState state, prevState;
        
        private readonly List<string> options = new List<string> {"GIVE ITEM", "REPEAT CONVERSATION", "THREATEN"};

        private readonly List<string> heroText = new List<string>
        {
            "Hey, is there a way you could tell",
            "your snake friend to move a little bit?",
        };
        
        private Texture2D textbox;
        private Rectangle Textbox;
        private int idx;
        private int exitIdx; 
        private int prevDecisionMade;
        private bool hasMadeADecision;

        public Dialogue(Texture2D _textbox)
        {
            textbox = _textbox;
        }
//Text field
        public void DrawText(NPC character, SpriteBatch spriteBatch, SpriteFont headlines, SpriteFont text, Hero hero, int decisionState)
        {
            // The box keeps the NPC's x, rises by half the NPC sprite height and is three times
            // the texture size; for example, a 40 by 20 texture gives a 120 by 60 box.
            Textbox = new Rectangle((int)character.position.X, (int)character.position.Y - character.Placement.Height / 2, textbox.Width * 3, textbox.Height  * 3);
            
            if (idx < character.sentences.Count)
            {
                spriteBatch.Draw(textbox, Textbox, Color.White);
                // Text starts a sixteenth of the box width in, at the box's vertical middle: 7 and
                // 30 pixels for a 120 by 60 box.
                spriteBatch.DrawString(text, character.sentences[idx], new Vector2(Textbox.X + Textbox.Width / 16, Textbox.Y + Textbox.Height / 2), Color.Black);
            }

            // Options appear only after every sentence has been passed, and only when exitIdx and
            // decisionState are both zero.
            if (idx >= character.sentences.Count && exitIdx == 0 && decisionState == 0)
            {
                DrawDecisionBox(character, spriteBatch, headlines, text, hero, 0);
            }
        }

        public void DrawDecisionBox(NPC character, SpriteBatch spriteBatch, SpriteFont headlines, SpriteFont text, Hero hero, int decisionState)
        {
            // Zero draws the three options numbered from 1; any other value draws the item list
            // instead.
            if (decisionState == 0)
            {
                for (var i = 0; i < options.Count; i++)
                {
                    spriteBatch.DrawString(text, (i + 1) + " " + options[i], new Vector2(character.position.X, character.position.Y + Game1.SCREENHEIGHT / 3 + i * 20), Color.White);
                }
            }
            else
            {
                spriteBatch.DrawString(text, "WHICH ITEM?", new Vector2(character.position.X, character.position.Y + Game1.SCREENHEIGHT / 3), Color.White);
            
                if (hero.Inventory.Count == 0)
                {
                    spriteBatch.DrawString(text, "There are no items to be given.", new Vector2(character.position.X, character.position.Y + Game1.SCREENHEIGHT / 3 + 20), Color.White);
                }
                else
                {
                    for (int i = 0; i < hero.Inventory.Count; i++)
                    {
                        // Items here are numbered from 1, unlike the lettered list in
                        // Decisions.DrawItemMenu.
                        spriteBatch.DrawString(text,(i + 1) +" " + hero.Inventory[i].name , new Vector2(character.position.X, character.position.Y + Game1.SCREENHEIGHT / 3 + (i + 1) * 20), Color.White);
                    }
                }
            }
        }


    }
}
