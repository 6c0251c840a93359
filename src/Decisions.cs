/*
 * Handles the menu shown after a conversation: GetDecisionInputs maps keys 1 to 3 and Escape onto
 * Game1.currentGameState, and GetItem maps A to C onto an inventory slot to hand to the NPC.
 * Threatening lowers reputation, appends a reply to the NPC's sentences and points the shared
 * Dialogues index at it. Both draw methods lay out rows below the hero in the order the keys are
 * read. Keys are checked with IsKeyDown only, so a held key acts on every call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace QuameRio
{
    class Decisions
    {
        private readonly List<string> options = new List<string> {"GIVE ITEM", "REPEAT CONVERSATION", "THREATEN"};

        private readonly List<string> heroText = new List<string>
        {
            "Hey, is there a way you could tell",
            "your snake friend to move a little bit?",
        };
        
        private KeyboardState state, prevState;

        public void GetDecisionInputs(KeyboardState _state, Hero hero, NPC character, Dialogues dialogues)
        {
            state = _state;

            // Give is accepted only when the inventory is not empty; DrawDecisionBox greys option
            // 1 under the same condition.
            if (state.IsKeyDown(Keys.D1) && hero.Inventory.Count > 0) //Give item
            {
                Game1.currentGameState = (int)Game1.GameStates.CHOOSE_ITEM;
            }
            else if (state.IsKeyDown(Keys.D2)) //Repeat conversation
            {
                Game1.currentGameState = (int)Game1.GameStates.TALKING;
            }
            else if (state.IsKeyDown(Keys.D3) && !character.hasBeenThreatened) //Threaten
            {
                // The flag is set first, so this branch cannot run again for this NPC and option 3
                // is drawn greyed.
                character.hasBeenThreatened = true;
                hero.reputation = hero.reputation - 50;
                    
                if (character.name.Equals("boy"))
                {
                    // The boy costs an extra 50, so threatening him lowers reputation by 100 in
                    // all; any other NPC costs 50.
                    hero.reputation = hero.reputation - 50;
                }
                    
                if (character.name.Equals("snake"))
                {
                    character.sentences.Add("HISSSSS!!!"); //snake
                }
                else
                {
                    character.sentences.Add("Hey! Why are you being so mean to me?"); //boy & snake charmer
                }
                
                // Pointing idx at the reply just appended makes the TALKING view show only that
                // line; one N press then reaches the end of the list in Dialogues.Update.
                dialogues.idx = character.sentences.Count - 1;
                Game1.currentGameState = (int)Game1.GameStates.TALKING;
            }
            
            // This is a separate if, so Escape pressed together with 1, 2 or 3 still ends in
            // WALKING and overrides the state set above.
            if (state.IsKeyDown(Keys.Escape)) //Do nothing
            {
                Game1.currentGameState = (int)Game1.GameStates.WALKING;
            }
        }

        public void ExecuteDecisions()
        {

        }

        public void GetItem(KeyboardState _state, Hero hero, NPC character)
        {
            state = _state;
            int itemIdx = -1;

            if (state.IsKeyDown(Keys.A))
            {
                itemIdx = 0;
            }
            else if ( state.IsKeyDown(Keys.B))
            {
                itemIdx = 1;
            }
            else if (state.IsKeyDown(Keys.C))
            {
                itemIdx = 2;
            }            
            else if (state.IsKeyDown(Keys.Escape))
            {
                Game1.currentGameState = (int)Game1.GameStates.WALKING;
            }

            // This needs both a pressed item key and an item in that slot; for example, pressing C
            // with only two items does nothing.
            if (itemIdx >= 0 && hero.Inventory.Count > itemIdx)
            {
                // The item is added before it is removed, because after removal the index would
                // name a different item; Dialogues.Draw later reads the NPC's last inventory entry
                // to choose its reply.
                character.Inventory.Add(hero.Inventory[itemIdx]);
                hero.Inventory.Remove(hero.Inventory[itemIdx]);
                Game1.currentGameState = (int)Game1.GameStates.ITEM_TEXT;
            }
        }
        
        
        public void DrawDecisionBox(SpriteBatch spriteBatch, SpriteFont headlines, SpriteFont text, Hero hero, NPC character)
        {
            for (var i = 0; i < options.Count; i++)
            {
                Color color = Color.White;
                if ( i == 0 && hero.Inventory.Count == 0 )
                {
                    color = Color.Gray;
                }
                else if (i == 2 && character.hasBeenThreatened)
                {
                    color = Color.Gray;
                }
                spriteBatch.DrawString(headlines, (i + 1) + ": " + options[i].ToUpper(), new Vector2(hero.position.X, hero.position.Y + Game1.SCREENHEIGHT / 6 + i * 20), color);
            }
        }
        
        public void DrawItemMenu(SpriteBatch spriteBatch, SpriteFont headlines, SpriteFont text, Hero hero)
        {
            spriteBatch.DrawString(headlines, "WHICH ITEM?", new Vector2(hero.position.X, hero.position.Y + Game1.SCREENHEIGHT / 6), Color.White);
            
            if (hero.Inventory.Count == 0)
            {
                spriteBatch.DrawString(text, "There are no items in your Inventory.", new Vector2(hero.position.X, hero.position.Y + Game1.SCREENHEIGHT / 6 + 20), Color.White);
            }
            else
            {
                for (int i = 0; i < hero.Inventory.Count; i++)
                {
                    // 'A', 'B' and so on, matching the keys GetItem reads.
                    spriteBatch.DrawString(text,((char) ('A' + i)) +": " + hero.Inventory[i].name , new Vector2(hero.position.X, hero.position.Y + Game1.SCREENHEIGHT / 6 + (i + 1) * 20), Color.White);
                }
            }

        }

    }
    
}
