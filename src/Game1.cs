namespace QuameRio
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Drives the whole game as a state machine on currentGameState, a static int compared against
    /// casts of GameStates. Hero and Dialogues/Decisions write to it directly, so any state change
    /// can come from outside this class too.
    /// </summary>
    public class Game1 : Game
    {
        public GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Static so Hero and the dialogue classes can switch states without a reference to the
        /// game. Holds a GameStates value cast to int; its numeric order must match the enum.
        /// </summary>
        public static int currentGameState;
        private Hero hero;
        private NPC boy;
        private NPC snakeCharmer;
        private NPC snake;
        private NPC witch;
        private NPC stone1;
        private NPC stone2;
        private Background backgroundMain;
        private Background backgroundSmallLeft;
        private Background backgroundSmallRight;
        private Background backgroundHome;
        private HerosHome home;
        private Vector2 position;
        public static int SCREENWIDTH;
        public static int SCREENHEIGHT;
        private Texture2D shield;
        public Camera camera;
        public SpriteFont neucha;    // fontType_neucha
        public SpriteFont dokdo;     // fontType_dokdo
        private Dialogues dialogues;
        private Decisions decisions;
        public Item mouse;
        public Item gem;
        public Item potion;
        private Texture2D inventoryBox;
        private Texture2D box; // it's point is to give background to text
        // variables used to check whether the reputation was already changed for a given item
        private bool boyHasPotion;
        private bool boyHasGem;
        private bool boyHasMouse;
        private bool snakeHasPotion;
        private bool snakeHasGem;
        private bool snakeHasMouse;
        private bool witchHasPotion;
        private bool witchHasMouse;
        private List<NPC> characters = new List<NPC>();
        private List<Background> worldBackground = new List<Background>();
        /// <summary>
        /// Set by Hero.Update through an out parameter each WALKING frame, so it can be null. The
        /// talking and deciding states read whatever was last set here.
        /// </summary>
        private NPC TalkingTo;
        public bool isGameOver;
        private Texture2D titlescreen;
        private Texture2D introductionScreen;
        private Texture2D controlsScreen;
        private Texture2D[] titlescreens;
        private int titleScreenIdx;

        private Texture2D goodScreen;
        private Texture2D mediocreScreen;
        private Texture2D badScreen;
        private Texture2D[] endscreens;
        private KeyboardState prevState;
        /// <summary>
        /// Never read; the title screens advance on Enter only.
        /// </summary>
        private System.TimeSpan titleScreenTime = new System.TimeSpan(0, 0, 6);  // 0 hours, 0 minutes, 6 seconds

        public Game1()
        {
            this.graphics = new GraphicsDeviceManager(this);
            this.Content.RootDirectory = "Content";
        }

        /// <summary>
        /// The cases in Update and Draw compare against these values cast to int, so reordering the
        /// members changes which numbers the states have.
        /// </summary>
        public enum GameStates
        {
            TITLESCREEN,
            WALKING,
            TALKING,
            DECIDING,
            CHOOSE_ITEM,
            ITEM_TEXT,
            NPCS_VANISH,

            GAME_OVER,
        }

        protected override void Initialize()
        {
            // Read from the viewport after base construction but before LoadContent, so the hero's
            // start position below uses the real window size.
            SCREENHEIGHT = this.graphics.GraphicsDevice.Viewport.Height;
            SCREENWIDTH = this.graphics.GraphicsDevice.Viewport.Width;

            this.position = new Vector2(SCREENWIDTH / 2, SCREENHEIGHT / 2);

            // The game opens on the title sequence.
            currentGameState = (int)GameStates.TITLESCREEN;

            base.Initialize();
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(this.GraphicsDevice);

            // hero stays in the middle of the screen
            this.hero = new Hero(
                this.Content.Load<Texture2D>("chero_front_small"),
                this.Content.Load<Texture2D>("chero_left_small"),
                this.Content.Load<Texture2D>("chero_back_small"),
                this.Content.Load<Texture2D>("chero_right_small"),
                this.position);

            // items
            this.mouse = new Item(this.Content.Load<Texture2D>("cmouse_small"), this.Content.Load<Texture2D>("cmouse_tiny"), new Vector2(100, 400), "mouse", false);
            // The gem and potion use their tiny texture for both slots, because they are only ever
            // shown in the inventory bar.
            this.gem = new Item(this.Content.Load<Texture2D>("cgem_tiny"), this.Content.Load<Texture2D>("cgem_tiny"), new Vector2(100, 100), "gem", false);
            this.potion = new Item(this.Content.Load<Texture2D>("cpotion_tiny"), this.Content.Load<Texture2D>("cpotion_tiny"), new Vector2(100, 100), "potion", false);

            // if you don't want an NPC to cause the switching of a gamestate (because there's nothing to talk about), make sentenceable false
            this.boy = new NPC("boy", "BOY", this.Content.Load<Texture2D>("cboy_small"), new Vector2(75, 0), true, null);
            this.snakeCharmer = new NPC("snakeCharmer", "SNAKE CHARMER", this.Content.Load<Texture2D>("csnake_charmer_small"), new Vector2(350, 0), true, null);
            this.snake = new NPC("snake", "SNAKEY", this.Content.Load<Texture2D>("csnake_small"), new Vector2(350, 100), true, null);
            // The witch holds the potion and stone1 holds the gem; these are the items those NPCs
            // can hand over.
            this.witch = new NPC("witch", "WITCH", this.Content.Load<Texture2D>("cwitch_small"), new Vector2(500, 500), true, this.potion);
            this.stone1 = new NPC("stone1", "STONE", this.Content.Load<Texture2D>("cstone2_small"), new Vector2(250, -100), true, this.gem);
            this.stone2 = new NPC("stone2", "STONE", this.Content.Load<Texture2D>("cstone3_small"), new Vector2(250, -250), true, null);

            // characters need to be added in order to be able to iterate over them and see whether THE HERO touches any of them (not for loading)
            this.characters.Add(this.boy);
            this.characters.Add(this.snakeCharmer);
            this.characters.Add(this.snake);
            this.characters.Add(this.witch);
            this.characters.Add(this.stone1);
            this.characters.Add(this.stone2);

            // get font types
            this.neucha = this.Content.Load<SpriteFont>("Fonts/Neucha");
            this.dokdo = this.Content.Load<SpriteFont>("Fonts/Dokdo-Regular");

            // different backgrounds
            // I need a big background and two smaller ones cause I can't walk on the snake sprite, but the background beneath it is supposed to be walkable
            this.backgroundMain = new Background(this.Content.Load<Texture2D>("background_lilac_big"), true, new Rectangle(0, 0, 600, 600));
            this.worldBackground.Add(this.backgroundMain); // main background is FIRST!!
            // The two small strips leave a 100-pixel gap from x 250 to 350 at y -250..0. That gap
            // is where the snake stands, so the walkable check can't route the hero through it.
            this.backgroundSmallLeft = new Background(this.backgroundMain.texture, true, new Rectangle(0, -250, 250, 250));
            this.worldBackground.Add(this.backgroundSmallLeft);
            this.backgroundSmallRight = new Background(this.backgroundMain.texture, true, new Rectangle(350, -250, 250, 250));
            this.worldBackground.Add(this.backgroundSmallRight);
            // The home area starts at y -850 and is 600 high, so it ends at -250 and meets the
            // small strips.
            this.backgroundHome = new Background(this.backgroundMain.texture, true, new Rectangle(0, -850, 600, 600));
            this.worldBackground.Add(this.backgroundHome);

            // camera and classes that draw stuff
            this.camera = new Camera();
            this.dialogues = new Dialogues();
            this.decisions = new Decisions();

            // assets for drawing on the window
            this.shield = this.Content.Load<Texture2D>("new_shield");

            // title screens and such
            this.titlescreen = this.Content.Load<Texture2D>("titlescreen");
            this.introductionScreen = this.Content.Load<Texture2D>("introduction");
            this.controlsScreen = this.Content.Load<Texture2D>("controls");
            // The order is title, introduction, controls; titleScreenIdx indexes this array.
            this.titlescreens = new Texture2D[] { this.titlescreen, this.introductionScreen, this.controlsScreen };

            // end screens
            this.goodScreen = this.Content.Load<Texture2D>("goodscreen");
            this.mediocreScreen = this.Content.Load<Texture2D>("mediocrescreen");
            this.badScreen = this.Content.Load<Texture2D>("badscreen");
            // Index 0 is the good ending, 1 the mediocre and 2 the bad; the GAME_OVER draw case
            // relies on this order.
            this.endscreens = new Texture2D[] { this.goodScreen, this.mediocreScreen, this.badScreen };

            // inventory and box
            this.inventoryBox = this.Content.Load<Texture2D>("inventory_box");
            this.box = this.Content.Load<Texture2D>("box_new");

            // home that hero will sooner or later see and go to
            this.home = new HerosHome(this.Content.Load<Texture2D>("home"), new Vector2(100, -800));
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            KeyboardState kstate = Keyboard.GetState();
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == Microsoft.Xna.Framework.Input.ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Delete))
            {
                this.Exit();
            }

            // Checked before the switch on every frame, so reaching home overrides any state,
            // including an open dialogue. IsHeroHome also sets the state itself.
            if (this.hero.IsHeroHome(this.home.Placement))
            {
                currentGameState = (int)GameStates.GAME_OVER;
            }

            switch (currentGameState)
            {
                // * //* //* //* //* 0 //* //* //* //* //* 
                case (int)GameStates.TITLESCREEN:

                    // cycle through titlescreens, intro, and controls
                    this.camera.FollowPlayer(this.hero);
                    // Comparing with prevState makes one press advance one screen. Without it,
                    // holding Enter would skip every screen in a few frames.
                    if (kstate.IsKeyDown(Keys.Enter) && this.prevState.IsKeyUp(Keys.Enter))
                    {
                        // iterate through titlescreen array
                        if (this.titleScreenIdx < this.titlescreens.Length)
                        {
                            this.titleScreenIdx++;
                        }

                        // change gamestate when all screens have appeared
                        if (this.titleScreenIdx >= this.titlescreens.Length)
                        {
                            this.titleScreenIdx = 0;
                            currentGameState = (int)GameStates.WALKING;
                        }
                    }

                    // prevState is only updated in this state, so it is used only for the title
                    // edge detection.
                    prevState = kstate;

                    break;

                // * //* //* //* //* 1 //* //* //* //* //* WALKING
                case (int)GameStates.WALKING:
                    // TalkingTo is overwritten every walking frame, with null when no NPC is near.
                    this.hero.Update(kstate, this.characters, this.worldBackground, out this.TalkingTo);
                    this.camera.FollowPlayer(this.hero);

                    // hero picks up items if it touches them
                    this.hero.PickUpItem(this.mouse);
                    break;

                // * //* //* //* //* 2 //* //* //* //* //* TALKING
                case (int)GameStates.TALKING:

                    // it's imperative that this method is in this case only, since we draw dialogue stuff later in the Draw function only under this case
                    this.dialogues.Update(kstate, this.TalkingTo);
                    break;

                // * //* //* //* //* 3 //* //* //* //* //* DECIDING
                case (int)GameStates.DECIDING:

                    // a method that checks for keypresses that tell us how to deal with the NPC's words
                    this.decisions.GetDecisionInputs(kstate, this.hero, this.TalkingTo, this.dialogues);
                    break;

                // * //* //* //* //* 4 //* //* //* //* //* CHOOSING ITEM
                case (int)GameStates.CHOOSE_ITEM:

                    // if current character has anything, give it to him
                    this.decisions.GetItem(kstate, this.hero, this.TalkingTo);
                    break;

                // * //* //* //* //* 5 //* //* //* //* //* ITEM TEXT
                case (int)GameStates.ITEM_TEXT:

                    // describe item and whether hero insulted her/him
                    this.dialogues.Update(kstate, this.TalkingTo);
                    System.Console.WriteLine("am here now!!! ITEMTEXT");
                    break;

                // * //* //* //* //* 6 //* //* //* //* //* NPCS VANISH
                case (int)GameStates.NPCS_VANISH:

                    // characters that disappear if the hero makes them feel offended
                    // the snake will only disappear if his owner is insulted. vise versa
                    if (this.snake.Inventory.Contains(this.mouse) || this.snakeCharmer.Inventory.Contains(this.mouse))
                    {
                        this.snake.position = new Vector2(-1000, 2000);
                        currentGameState = (int)GameStates.WALKING;
                    }

                    if (this.boy.Inventory.Contains(this.potion))
                    {
                        this.boy.position = new Vector2(-2000, -2000);
                        currentGameState = (int)GameStates.WALKING;
                    }

                    if (this.boy.Inventory.Contains(this.mouse))
                    {
                        this.boy.position = new Vector2(-2000, -2000);
                        currentGameState = (int)GameStates.WALKING;
                    }

                    if (this.boy.Inventory.Contains(this.gem))
                    {
                        this.boy.position = new Vector2(-2000, -2000);
                        currentGameState = (int)GameStates.WALKING;
                    }

                    // Whatever the checks above found, this state always lasts a single frame and
                    // returns to walking.
                    currentGameState = (int)GameStates.WALKING;
                    break;

                // * //* //* //* //* 7 //* //* //* //* //* GAME OVER SCREEN
                case (int)GameStates.GAME_OVER:
                    break;
            }

            // all of those bools determine whether the reputation was already changed for an item given to an NPC
            // in general, we change the reputation value here
            if (this.snake.Inventory.Contains(this.mouse) || this.snakeCharmer.Inventory.Contains(this.mouse))
            {
                if (this.snakeHasMouse == false)
                {
                    this.hero.reputation += 50;
                    this.snakeHasMouse = true;
                }
            }

            // Giving the gem to the witch pays out the potion. potion.isPickedUp works as the
            // once-only flag here, so the potion is added and scored a single time.
            if (this.witch.Inventory.Contains(this.gem) && this.potion.isPickedUp == false)
            {
                this.hero.Inventory.Add(this.potion);
                this.potion.isPickedUp = true;
                this.hero.reputation += 50;
            }

            if (this.boy.Inventory.Contains(this.potion) && this.boyHasPotion == false)
            {
                this.hero.reputation += 100;
                this.boyHasPotion = true;
            }

            if (this.boy.Inventory.Contains(this.mouse) && this.boyHasMouse == false)
            {
                this.hero.reputation -= 100;
                this.boyHasMouse = true;
            }

            if (this.witch.Inventory.Contains(this.mouse) && this.witchHasMouse == false)
            {
                this.hero.reputation += 50;
                this.witchHasMouse = true;
            }

            if (this.witch.Inventory.Contains(this.potion) && this.witchHasPotion == false)
            {
                this.hero.reputation -= 50;
                this.witchHasPotion = true;
            }

            if (this.boy.Inventory.Contains(this.gem) && this.boyHasGem == false)
            {
                this.hero.reputation += 50;
                this.boyHasGem = true;
            }

            if (this.snake.Inventory.Contains(this.gem) || this.snakeCharmer.Inventory.Contains(this.gem))
            {
                if (this.snakeHasGem == false)
                {
                    this.hero.reputation += 50;
                    this.snakeHasGem = true;
                }
            }

            // Giving the potion to the snake or charmer sets its flag but leaves the reputation
            // unchanged.
            if (this.snake.Inventory.Contains(this.potion) || this.snakeCharmer.Inventory.Contains(this.potion))
            {
                if (this.snakeHasPotion == false)
                {
                    this.snakeHasPotion = true;
                }
            }

            // true if in hero's inventory
            if (this.hero.Inventory.Contains(this.potion))
            {
                this.hero.HadPotion = true;
            }

            if (this.hero.Inventory.Contains(this.gem))
            {
                this.hero.HadGem = true;
            }

            if (this.hero.Inventory.Contains(this.mouse))
            {
                this.hero.HadMouse = true;
            }

            base.Update(gameTime);
        }

        // this is where we must add our "things" to the screen
        protected override void Draw(GameTime gameTime)
        {
            // The clear color shows around the edges of the map backgrounds.
            this.GraphicsDevice.Clear(new Color(121, 30, 178));

            // Everything in this batch goes through the camera matrix. Screen-fixed elements are
            // therefore placed relative to the hero's world position, since the camera keeps the
            // hero centred.
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, this.camera.Transformation);

            // this is only about the background
            foreach (var background in this.worldBackground)
            {
                // Backgrounds are drawn first so NPCs, items and the hero appear on top of them.
                this.spriteBatch.Draw(background.texture, background.Placement, Color.White);
            }

            // for each NPC, draw them
            foreach (var character in this.characters)
            {
                this.spriteBatch.Draw(character.sprite, character.Placement, Color.White);
            }

            // make sure that items are drawn if they're not in any inventories
            this.mouse.DrawOnMap(this.spriteBatch);

            this.hero.DrawHero(this.spriteBatch);
            this.home.Draw(this.spriteBatch);

            // current reputation
            // gets drawn in absolute positions, so use .position vector to determine position relative to the top left corner of the window (hero's position when
            // at the origin)
            this.spriteBatch.Draw(this.shield, new Rectangle((int)this.hero.position.X + (SCREENWIDTH / 2) - (this.shield.Width / 2), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.shield.Height / 2), this.shield.Width, this.shield.Height), Color.White);

            this.spriteBatch.DrawString(this.dokdo, "REP:", new Vector2((int)this.hero.position.X + (SCREENWIDTH / 2) - (this.shield.Width / 2) + (this.shield.Width / 4), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.shield.Height / 2) + (this.shield.Height / 4)), Color.Black);
            // A "+" is added for zero and positive scores; negative numbers already carry their
            // own "-".
            this.spriteBatch.DrawString(this.dokdo, (this.hero.reputation >= 0 ? "+" : string.Empty) + this.hero.reputation, new Vector2((int)this.hero.position.X + (SCREENWIDTH / 2) - (this.shield.Width / 2) + (this.shield.Width / 3), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.shield.Height / 2) + (this.shield.Height / 4) + 25), Color.Black);

            switch (currentGameState)
            {
                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 0 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.TITLESCREEN:
                    // draw title screen
                    if (this.titleScreenIdx < this.titlescreens.Length)
                    {
                        // Every full-screen image uses the introduction screen's size, so all
                        // title and end images are expected to be that size.
                        this.spriteBatch.Draw(this.titlescreens[this.titleScreenIdx], new Rectangle((int)this.hero.position.X - (SCREENWIDTH / 2) + (this.hero.Placement.Width / 2), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.hero.Placement.Height / 2), this.introductionScreen.Width, this.introductionScreen.Height), Color.White);
                    }

                    // if not first screen, tell user to press enter to continue
                    if (this.titleScreenIdx > 0 && this.titleScreenIdx < this.titlescreens.Length)
                    {
                        // draw message saying that user should press enter to view next screen
                        this.spriteBatch.DrawString(this.dokdo, "PRESS ENTER TO CONTINUE", new Vector2((int)this.hero.position.X - (SCREENWIDTH / 2) + (this.hero.Placement.Width / 2) + 20, this.hero.position.Y + (SCREENHEIGHT / 2) + 20), Color.White);
                    }

                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 1 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.WALKING:
                    this.spriteBatch.DrawString(
                        this.dokdo,
                        "ENTER...TALK/INVESTIGATE     DEL...EXIT GAME",
                        new Vector2(this.hero.position.X - (SCREENWIDTH / 4), this.hero.position.Y + (SCREENHEIGHT / 2)),
                        Color.White);
                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 2 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.TALKING:
                    // this methods draws a dialogue window
                    this.dialogues.Draw(this.spriteBatch, this.hero, this.TalkingTo, this.dokdo, this.neucha, this.box);
                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 3 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.DECIDING:

                    // this is the answer window that is drawn on the screen when the hero's words go through
                    this.decisions.DrawDecisionBox(this.spriteBatch, this.dokdo, this.neucha, this.hero, this.TalkingTo);
                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 4 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.CHOOSE_ITEM:
                    this.decisions.DrawItemMenu(this.spriteBatch, this.dokdo, this.neucha, this.hero);
                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 5 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.ITEM_TEXT:
                    // like every other state, just call class that that gamestate is about
                    this.dialogues.Draw(this.spriteBatch, this.hero, this.TalkingTo, this.dokdo, this.neucha, this.box);
                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 6 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.NPCS_VANISH:

                    break;

                // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//* // 7 // * //*//* //*//* //*//* //*//* //*//* //*//* //*//* //*//*//
                case (int)GameStates.GAME_OVER:

                    float theX = hero.position.X;
                    float theY = hero.position.Y;
                    Color color = Color.White;

                    // A good ending needs exactly 200. For example, boy gem +50, snake mouse +50,
                    // witch gem +50 and witch mouse +50 sum to 200, while any higher score falls
                    // through to the mediocre screen.
                    if (this.hero.reputation == 200)
                    {
                        // hero answered everything the way NPCs wanted you to
                        this.spriteBatch.Draw(this.endscreens[0], new Rectangle((int)this.hero.position.X - (SCREENWIDTH / 2) + (this.hero.Placement.Width / 2), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.hero.Placement.Height / 2), this.introductionScreen.Width, this.introductionScreen.Height), Color.White);
                        theX = hero.position.X - 100;
                        theY = hero.position.Y + 175;
                        color = Color.Black;
                        this.spriteBatch.DrawString(this.dokdo, "YOU DID EXTRAORDINARILY WELL! CONGRATS!", new Vector2(theX, theY + 60), Color.Black);
                    }
                    else if (this.hero.reputation > -250)
                    {
                        theX = hero.position.X + 100;
                        theY = hero.position.Y + 100;

                        // -250 < reputation, but not 200
                        this.spriteBatch.Draw(this.endscreens[1], new Rectangle((int)this.hero.position.X - (SCREENWIDTH / 2) + (this.hero.Placement.Width / 2), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.hero.Placement.Height / 2), this.introductionScreen.Width, this.introductionScreen.Height), Color.White);

                        this.spriteBatch.DrawString(this.dokdo, "YOU CAN DO BETTER!", new Vector2(theX, theY + 60), color);
                    }
                    else
                    {
                        theX = hero.position.X - 100;
                        theY = hero.position.Y - 100;

                        // reputation <= -250
                        this.spriteBatch.Draw(this.endscreens[2], new Rectangle((int)this.hero.position.X - (SCREENWIDTH / 2) + (this.hero.Placement.Width / 2), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.hero.Placement.Height / 2), this.introductionScreen.Width, this.introductionScreen.Height), Color.White);
                        this.spriteBatch.DrawString(this.dokdo, "WOW. IT'S IMPOSSIBLE TO DO WORSE.", new Vector2(theX, theY + 60), color);
                    }

                    // this isn't on the above if block, cause it's true no matter what the user's reputation is
                    this.spriteBatch.DrawString(this.dokdo, "THE HERO HAS ARRIVED HOME.", new Vector2(theX, theY), color);
                    this.spriteBatch.DrawString(this.dokdo, "YOUR REPUTATION:", new Vector2(theX, theY + 20), color);
                    this.spriteBatch.DrawString(this.dokdo, "" + this.hero.reputation, new Vector2(theX, theY + 40), color);
                    this.spriteBatch.DrawString(this.dokdo, "PRESS DEL TO END THE GAME.", new Vector2(theX, theY + 80), color);
                    break;
            }

            // draw items of the HERO
            for (var i = 0; i < this.hero.Inventory.Count; i++)
            {
                this.spriteBatch.Draw(this.inventoryBox, new Rectangle((int)this.hero.position.X - (SCREENWIDTH / 2) + (42 * i) + (this.hero.directionHero.Width / 2), (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.hero.directionHero.Height / 2), this.inventoryBox.Width, this.inventoryBox.Height), Color.White);
                this.spriteBatch.Draw(this.hero.Inventory[i].tinyTexture, new Rectangle((int)this.hero.position.X - (SCREENWIDTH / 2) + (42 * i) + (this.hero.directionHero.Width / 2) + 2, (int)this.hero.position.Y - (SCREENHEIGHT / 2) + (this.hero.directionHero.Height / 2) + 2, this.hero.Inventory[i].tinyTexture.Width, this.hero.Inventory[i].tinyTexture.Height), Color.White);
            }

            this.spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
