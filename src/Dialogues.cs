using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

// Class for all the other, more simple dialogues -> Next Line / Text
namespace QuameRio
{
    class Dialogues
    {
        private KeyboardState state, prevState;
        public int idx;

        /// <summary>
        /// N is acted on only on the frame it goes down, so holding the key advances a single line.
        /// </summary>
        public void Update(KeyboardState _state, NPC character)
        {
            state = _state;

            // The broken stone has no sentences, so the conversation is closed at once.
            if (character.name.Equals("stone2")) //When StoneChamber has been opened (stone2 = broken stone), no dialogue shows up
            {
                Game1.currentGameState = (int)Game1.GameStates.WALKING;
            }
            
            if (prevState.IsKeyUp(Keys.N) && state.IsKeyDown(Keys.N))
            {
                if (Game1.currentGameState == (int)Game1.GameStates.TALKING && idx < character.sentences.Count) // Dialogues
                {
                    idx++;
                    if (idx == character.sentences.Count)
                    {
                        // A threatened boy leaves the game area at the end of his lines instead of
                        // opening the decisions.
                        if (character.name.Equals("boy") && character.hasBeenThreatened)
                        {
                            Game1.currentGameState = (int)Game1.GameStates.WALKING; //Nothing happens
                            character.position = new Vector2(-2000, -2000); //Boy is thrown aside
                            idx = 0; //index gets reset, so when he gets dragged back, the dialogue shows up again on the first screen
                        }
                        else if (character.name.Equals("stone1")) // Gem which is found (stone1 = unbroken stone)
                        {
                            Game1.currentGameState = (int)Game1.GameStates.WALKING; //Nothing happens
                            idx = 0; //index gets reset, so when the player repeated the conversation with the stone, the dialogue shows up again on the first screen
                        }
                        else
                        { 
                            Game1.currentGameState = (int)Game1.GameStates.DECIDING; //Decisions (default DialogueState)
                            idx = 0;
                        }
                    }
                }
                // This runs after the state 2 branch. A press that ends the dialogue lands in
                // state 3, not 5, so one press never skips two screens.
                if (Game1.currentGameState == (int)Game1.GameStates.ITEM_TEXT) //Also checks if N is pressed on the ItemGiven Screen
                {
                    Game1.currentGameState = (int)Game1.GameStates.NPCS_VANISH;
                }
            }

            // The stone has no decision menu. If idx reaches the end by any other path, the talk
            // closes here too.
            if (character.name.Equals("stone1") && idx == character.sentences.Count) //Block a second way to close the Textbox (no return in decision menu)
            {
                Game1.currentGameState = (int)Game1.GameStates.WALKING; //Nothing happens
                idx = 0;
            }

            if (state.IsKeyDown(Keys.Escape)) //Ends conversation
            {
                Game1.currentGameState = (int)Game1.GameStates.WALKING; //No states in the game
                idx = 0; //index gets reset, so in case the conversation gets repeated it shows up on the first screen
            }
            
            // The key state is saved only after every check, so the edge test compares with the
            // previous frame.
            prevState = state;
        }

        public void Draw(SpriteBatch spriteBatch, Hero hero, NPC character, SpriteFont headlines, SpriteFont text, Texture2D box)
        {
            if (!character.name.Equals("stone2")) // When StoneChamber has been opened (stone2 = broken stone), nothing happens
            {
                spriteBatch.Draw(box, new Vector2(character.position.X, character.position.Y - 20), Color.White); //Draws the box
            
                // The reply is chosen by the last item the character received. An empty inventory
                // here would make the index -1 and throw.
                if (Game1.currentGameState == (int)Game1.GameStates.ITEM_TEXT) // Checks if the item has been given (state 3 -> state 4 -> state 5)
                {
                    // The afterGivingItem index is tied to the item: 0 for mouse, 1 for gem, 2 for
                    // potion. Every list must keep that order.
                    if (character.Inventory[character.Inventory.Count - 1].name.Equals("mouse")) //to the snake charmer
                    {
                        spriteBatch.DrawString(headlines, character.displayName, new Vector2(character.position.X, character.position.Y - 20), Color.Black);
                        spriteBatch.DrawString(text, character.afterGivingItem[0], character.position, Color.Black);
                        spriteBatch.DrawString(headlines, "N...NEXT     ESC...LEAVE CONVERSATION", new Vector2(hero.position.X - Game1.SCREENWIDTH / 4, hero.position.Y + Game1.SCREENHEIGHT / 2), Color.White);
                    }
                    else if (character.Inventory[character.Inventory.Count - 1].name.Equals("gem")) //to the stone
                    {
                        spriteBatch.DrawString(headlines, character.displayName, new Vector2(character.position.X, character.position.Y - 20), Color.Black);
                        spriteBatch.DrawString(text, character.afterGivingItem[1], character.position, Color.Black);
                        spriteBatch.DrawString(headlines, "N...NEXT     ESC...LEAVE CONVERSATION", new Vector2(hero.position.X - Game1.SCREENWIDTH / 4, hero.position.Y + Game1.SCREENHEIGHT / 2), Color.White);
                    }
                    else if (character.Inventory[character.Inventory.Count - 1].name.Equals("potion")) //to the witch
                    {
                        spriteBatch.DrawString(headlines, character.displayName, new Vector2(character.position.X, character.position.Y - 20), Color.Black);
                        spriteBatch.DrawString(text, character.afterGivingItem[2], character.position, Color.Black);
                        spriteBatch.DrawString(headlines, "N...NEXT     ESC...LEAVE CONVERSATION", new Vector2(hero.position.X - Game1.SCREENWIDTH / 4, hero.position.Y + Game1.SCREENHEIGHT / 2), Color.White);
                    }
                }
                else if (idx < character.sentences.Count) //Normal dialogue
                {
                    spriteBatch.DrawString(headlines, character.displayName, new Vector2(character.position.X, character.position.Y - 20), Color.Black);
                    spriteBatch.DrawString(text, character.sentences[idx], character.position, Color.Black);
                    spriteBatch.DrawString(headlines, "N...NEXT     ESC...LEAVE CONVERSATION", new Vector2(hero.position.X - Game1.SCREENWIDTH / 4, hero.position.Y + Game1.SCREENHEIGHT / 2), Color.White);
                }
            }
        }
    }
}
