/*
 * Holds the player's sprites, map position, inventory and reputation, and moves the player by
 * keyboard one step per frame. Update first looks for an NPC within one step and, on Enter,
 * switches Game1's shared static currentGameState to TALKING. It then moves along at most one
 * axis, blocked by the four NPC side tests and allowed only if the box just beyond the sprite
 * overlaps some Background. DrawHero reads the keyboard state that Update stored, so it shows the
 * facing chosen in the latest Update call. IsHeroHome also writes currentGameState directly.
 */
namespace QuameRio
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public class Hero
    {
        public Texture2D hero_front;
        public Texture2D hero_left;
        public Texture2D hero_right;
        public Texture2D hero_back;
        public Vector2 position;
        public KeyboardState state;
        public bool HadMouse;
        public bool HadPotion;
        public bool HadGem;
        /// <summary>
        /// Items enter through PickUpItem, which skips items already held, and through Update,
        /// which adds stone1's item. Game1 draws them as the inventory bar.
        /// </summary>
        public List<Item> Inventory = new List<Item>();
        /// <summary>
        /// Starts at 0. Game1 changes it as NPCs receive items, and picks the end screen from it:
        /// exactly 200 is best, and -250 or lower is worst.
        /// </summary>
        public int reputation;
        /// <summary>
        /// Never read.
        /// </summary>
        public readonly List<string> sentences = new List<string> { "Hey, is there a way you could tell", "your snake friend to move a little bit?" };

        // current and previous facing sprites of the hero, initial value is the front of the hero
        public Texture2D directionHero;
        /// <summary>
        /// The sprite last chosen by an arrow key. DrawHero restores it when no arrow is held, so
        /// the hero keeps facing the last direction walked.
        /// </summary>
        public Texture2D prevDirection;

        /// <summary>
        /// Pixels moved per frame. It is also the margin used by the NPC side tests and the
        /// lookahead boxes.
        /// </summary>
        private readonly int stepSize = 5;

        public Rectangle Placement
        {
            get
            {
                // The box is sized by the front sprite, not by the current facing sprite or the
                // 100x100 size DrawHero uses. All collision and pickup tests use this size.
                return new Rectangle((int)this.position.X, (int)this.position.Y, this.hero_front.Width, this.hero_front.Height);
            }
        }

        public Hero(Texture2D h_front, Texture2D h_left, Texture2D h_back, Texture2D h_right, Vector2 pos)
        {
            this.hero_front = h_front;
            this.hero_left = h_left;
            this.hero_back = h_back;
            this.hero_right = h_right;
            this.directionHero = this.hero_front;
            this.prevDirection = this.hero_front;
            this.position = pos;
            this.reputation = 0;
            this.HadGem = false;
            this.HadMouse = false;
            this.HadPotion = false;
        }

        private bool TouchesAnywhere(List<NPC> characters)
        {
            // The conversation check in Update uses this to require an actual side contact in
            // addition to the diagonal proximity found by ConversationNPC.
            return this.TouchesObstacleTop(characters) ||
                   this.TouchesObstacleBottom(characters) ||
                   this.TouchesObstacleRight(characters) ||
                   this.TouchesObstacleLeft(characters);
        }

        public void Update(KeyboardState state, List<NPC> characters, List<Background> backgroundList, out NPC character)
        {
            this.state = state;

            // method below updates CHARACTER to the current NPC the hero is talking to or null
            character = this.ConversationNPC(characters);

            // Enter is read as held, not as a fresh press, so a talk starts on any walking frame
            // where Enter is down while touching an NPC.
            if (character != null && this.TouchesAnywhere(characters) && state.IsKeyDown(Keys.Enter))
            {
                // In Game1, stone1 carries the gem. Game1 sets HadGem in the same frame once the
                // gem is in the inventory, so the gem is added only once.
                if (character.name.Equals("stone1") && this.HadGem.Equals(false))
                {
                    this.Inventory.Add(character.item);
                }

                // After the gem is taken, stone1 no longer starts a talk. Every other NPC always
                // does.
                if (character.name.Equals("stone1") == false || this.HadGem.Equals(false))
                {
                    Game1.currentGameState = (int)Game1.GameStates.TALKING;
                    System.Console.WriteLine("WE CAN TALK NOW!!!");
                }
            }

            // The else-if chain moves along one axis per frame, with priority Right, Left, Up,
            // Down. Holding Right and Up moves 5 px right only.
            if (state.IsKeyDown(Keys.Right) && !this.TouchesObstacleRight(characters) && this.WalkableBackgroundRight(backgroundList))
            {
                this.position.X = this.position.X + this.stepSize;
            }
            else if (state.IsKeyDown(Keys.Left) && !this.TouchesObstacleLeft(characters) && this.WalkableBackgroundLeft(backgroundList))
            {
                this.position.X = this.position.X - this.stepSize;
            }
            else if (state.IsKeyDown(Keys.Up) && !this.TouchesObstacleTop(characters) && this.WalkableBackgroundTop(backgroundList))
            {
                this.position.Y = this.position.Y - this.stepSize;
            }
            else if (state.IsKeyDown(Keys.Down) && !this.TouchesObstacleBottom(characters) && this.WalkableBackgroundBottom(backgroundList))
            {
                this.position.Y = this.position.Y + this.stepSize;
            }
        }

        // finds the NPC that HERO collided with, or null
        private NPC ConversationNPC(List<NPC> allChars)
        {
            // Two test boxes are used, one shifted 5 px down-right and one shifted 5 px up-left.
            // The first NPC in list order that either box touches is returned, so list order
            // decides ties.
            Rectangle local_Hero = new Rectangle((int)this.position.X + this.stepSize, (int)this.position.Y + this.stepSize, this.directionHero.Width, this.directionHero.Height);
            Rectangle local_HeroB = new Rectangle((int)this.position.X - this.stepSize, (int)this.position.Y - this.stepSize, this.directionHero.Width, this.directionHero.Height);

            foreach (var character in allChars)
            {
                if (local_Hero.Intersects(character.Placement) || local_HeroB.Intersects(character.Placement))
                {
                    return character;
                }
            }

            return null;
        }

        // 4 walkable checks
        private bool WalkableBackgroundTop(List<Background> backgrounds)
        {
            // The test box sits a full sprite height plus one step above the hero. For a sprite
            // 100 high at y=0, it spans y=-105 to -5, so it misses backgroundMain (y 0 to 600) but
            // hits the strips at y -250 to 0. Any overlap with any background allows the step.
            Rectangle local_HeroBackground = new Rectangle((int)this.position.X, (int)this.position.Y - this.stepSize - this.directionHero.Height, this.directionHero.Width, this.directionHero.Height);

            foreach (var background in backgrounds)
            {
                if (local_HeroBackground.Intersects(background.Placement))
                {
                    return true;
                }
            }

            return false;
        }

        private bool WalkableBackgroundBottom(List<Background> backgrounds)
        {
            // The mirror of the top check: the box starts one step plus one sprite height below
            // the hero's top edge.
            Rectangle local_HeroBackground = new Rectangle((int)this.position.X, (int)(this.position.Y + this.stepSize + this.directionHero.Height), this.directionHero.Width, this.directionHero.Height);

            foreach (var background in backgrounds)
            {
                if (local_HeroBackground.Intersects(background.Placement))
                {
                    return true;
                }
            }

            return false;
        }

        private bool WalkableBackgroundRight(List<Background> backgrounds)
        {
            // The box starts one step plus one sprite width to the right of the hero's left edge.
            Rectangle local_HeroBackground = new Rectangle((int)this.position.X + this.stepSize + this.directionHero.Width, (int)this.position.Y, this.directionHero.Width, this.directionHero.Height);

            foreach (var background in backgrounds)
            {
                if (local_HeroBackground.Intersects(background.Placement))
                {
                    return true;
                }
            }

            return false;
        }

        private bool WalkableBackgroundLeft(List<Background> backgrounds)
        {
            // The box ends one step to the left of the hero's left edge, extending one sprite
            // width further left.
            Rectangle local_HeroBackground = new Rectangle((int)this.position.X - this.stepSize - this.directionHero.Width, (int)this.position.Y, this.directionHero.Width, this.directionHero.Height);

            foreach (var background in backgrounds)
            {
                if (local_HeroBackground.Intersects(background.Placement))
                {
                    return true;
                }
            }

            return false;
        }

        // 4 touches obstacles methods with four ifs each
        public bool TouchesObstacleLeft(List<NPC> obstacles)
        {
            foreach (var npc in obstacles)
            {
                // Left side intersect
                if (this.Placement.Left - this.stepSize < npc.Placement.Right)       // 'Placement.Left' is more left in absolute terms, same thing with the right ipsis verbis
                {                                                                      // Placement.Left = 5, npc.Placement.Right = 10; 5 - 1 < 10
                    if (this.Placement.Top < npc.Placement.Bottom)                   // Placement.Top = 1, npc.Placement.Bottom = 5; 1 < 5 important!
                    {
                        if (this.Placement.Bottom > npc.Placement.Top)               // Placement.Bottom = 5, npc.Placement.Top = 1; 5 > 1 important!
                        {
                            if (this.Placement.Right > npc.Placement.Right)          // Placement.Right = 10, npc.Placement.Right = 5; 10 > 5
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool TouchesObstacleTop(List<NPC> obstacles)
        {
            foreach (var npc in obstacles)
            {
                // Top side test
                if (this.Placement.Top - this.stepSize < npc.Placement.Bottom)
                {
                    if (this.Placement.Left < npc.Placement.Right)
                    {
                        if (this.Placement.Right > npc.Placement.Left)
                        {
                            if (this.Placement.Bottom > npc.Placement.Bottom)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool TouchesObstacleRight(List<NPC> obstacles)
        {
            foreach (var npc in obstacles)
            {
                // Blocks when the NPC's left edge lies between the hero's left edge and 5 px past
                // the hero's right edge, with vertical overlap.
                if (this.Placement.Right + this.stepSize > npc.Placement.Left)
                {
                    if (this.Placement.Top < npc.Placement.Bottom)
                    {
                        if (this.Placement.Bottom > npc.Placement.Top)
                        {
                            if (this.Placement.Left < npc.Placement.Left)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool TouchesObstacleBottom(List<NPC> obstacles)
        {
            foreach (var npc in obstacles)
            {
                // Blocks when the NPC's top edge lies between the hero's top and 5 px below the
                // hero's bottom, with horizontal overlap.
                if (this.Placement.Bottom + this.stepSize > npc.Placement.Top)
                {
                    if (this.Placement.Left < npc.Placement.Right)
                    {
                        if (this.Placement.Right > npc.Placement.Left)
                        {
                            if (this.Placement.Top < npc.Placement.Top)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Call after Update each frame, because the facing is taken from the keyboard state Update
        /// stored. The same key priority as movement decides which sprite is shown.
        /// </summary>
        public void DrawHero(SpriteBatch spriteBatch)
        {
            // let the hero do a directional turn first and then walk with his new sprite
            if (this.state.IsKeyDown(Keys.Right))
            {
                this.directionHero = this.hero_right;
                this.prevDirection = this.hero_right;
            }
            else if (this.state.IsKeyDown(Keys.Left))
            {
                this.directionHero = this.hero_left;
                this.prevDirection = this.hero_left;
            }
            else if (this.state.IsKeyDown(Keys.Up))
            {
                this.directionHero = this.hero_back;
                this.prevDirection = this.hero_back;
            }
            else if (this.state.IsKeyDown(Keys.Down))
            {
                this.directionHero = this.hero_front;
                this.prevDirection = this.hero_front;
            }
            else if (this.state.IsKeyUp(Keys.Down) && this.state.IsKeyUp(Keys.Up) && this.state.IsKeyUp(Keys.Left) && this.state.IsKeyUp(Keys.Right))
            {
                // With no arrow key held, the sprite falls back to the last direction walked.
                this.directionHero = this.prevDirection;
            }
            else if (this.directionHero != this.prevDirection)
            {
                this.directionHero = this.prevDirection;
            }

            // so that a direction is drawn when hero isn't explicitly faced in a new direction
            spriteBatch.Draw(this.directionHero, new Rectangle((int)this.position.X, (int)this.position.Y, 100, 100), Color.White);
        }

        // hero picks up items if he touches them
        public void PickUpItem(Item item)
        {
            // Game1 calls this every walking frame. The Contains guard keeps a touched item from
            // being added again on each frame of contact.
            if (this.Placement.Intersects(item.Placement) && !this.Inventory.Contains(item))
            {
                // put item into heros inventory
                this.Inventory.Add(item);
                item.isPickedUp = true;
            }
        }

        /// <summary>
        /// Game1 calls this every frame in every state, so touching the home rectangle ends the
        /// game at once.
        /// </summary>
        public bool IsHeroHome(Rectangle home)
        {
            if (this.Placement.Intersects(home))
            {
                // The state is set here and again by the caller on a true result, so either write
                // alone reaches GAME_OVER.
                Game1.currentGameState = (int)Game1.GameStates.GAME_OVER;
                return true;
            }

            return false;
        }
    }
}
