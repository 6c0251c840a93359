/*
 * Drives the game through the Play test harness: each test builds a Play, places the hero with
 * Walk, feeds frames of held keys through Frame, Hold, Press and Talk, then checks the game state,
 * hero position and facing, inventories, reputation and sampled screen pixels. Play.State is read
 * through the type, not an instance, so the asserts compare the current state after each step.
 * Private fields such as titleScreenIdx and dialogues are reached by name through Get, and text
 * layout is checked by measuring dark pixels against the font's MeasureString.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using QuameRio;
using Xunit;
using static QuameRio.Game1;

public class GameTests
{
    /// <summary>
    /// Exact colours that single-pixel samples must equal: the hero's sprite, the title background
    /// and the gold shield.
    /// </summary>
    static readonly Color HeroBlue = new(42, 111, 219), TitleBlue = new(40, 48, 72), ShieldGold = new(212, 175, 55);

    /// <summary>
    /// True as soon as any pixel of the area passes the test; an area with no match gives false.
    /// </summary>
    static bool Shows(Play play, Rectangle area, Func<Color, bool> test) => play.Screen(area).Any(test);

    /// <summary>
    /// Each channel must be above 200, so light grey counts as white as well.
    /// </summary>
    static bool White(Color c) => c.R > 200 && c.G > 200 && c.B > 200;

    /// <summary>Width of the black text in a band of the window, from its left edge.</summary>
    static int InkWidth(Play play, Rectangle band)
    {
        // The pixels are taken as rows of band.Width, so i % band.Width is a pixel's column: with
        // a width of 550, index 1105 is column 5.
        var pixels = play.Screen(band);
        // Starting at -1 makes a band with no dark pixel return a width of 0.
        var right = -1;
        for (var i = 0; i < pixels.Length; i++)
            if (pixels[i].R < 60 && pixels[i].G < 60 && pixels[i].B < 60) right = Math.Max(right, i % band.Width);
        // The rightmost dark column plus one: ink reaching column 5 gives a width of 6.
        return right + 1;
    }

    [Fact]
    public void EnterStepsFromTitleThroughIntroductionAndControlsToWalking()
    {
        using var play = new Play();
        var prompt = new Rectangle(60, 445, 300, 30);
        Assert.Equal(GameStates.TITLESCREEN, Play.State);
        Assert.Equal(TitleBlue, play.Screen(new Rectangle(400, 240, 1, 1))[0]);
        Assert.False(Shows(play, prompt, White));
        // Five frames with Enter held move titleScreenIdx only to 1, and the white prompt appears
        // once it is 1.
        play.Hold(5, Keys.Enter);
        Assert.Equal(1, play.Get<int>("titleScreenIdx"));
        Assert.True(Shows(play, prompt, White));
        play.Frame();
        // After the empty frame, the first press still leaves the title state and only the second
        // one starts walking.
        play.Press(Keys.Enter);
        Assert.Equal(GameStates.TITLESCREEN, Play.State);
        play.Press(Keys.Enter);
        Assert.Equal(GameStates.WALKING, Play.State);
    }

    [Fact]
    public void ArrowsMoveTheHeroFivePixelsOneAxisAtATimeWithTheCameraOnHim()
    {
        using var play = new Play().Walk(400, 240);
        // With two arrows held, only the horizontal one counts: x goes from 400 to 405 and y stays
        // 240.
        play.Frame(Keys.Right, Keys.Up);
        Assert.Equal(new Vector2(405, 240), play.Hero.position);
        Assert.Same(play.Hero.hero_right, play.Hero.directionHero);
        // Two frames of Up move y by 5 each, from 240 to 230.
        play.Hold(2, Keys.Up);
        Assert.Equal(new Vector2(405, 230), play.Hero.position);
        play.Frame();
        Assert.Same(play.Hero.hero_back, play.Hero.directionHero);
        // The hero's colour at (400, 240) while he stands at (405, 230) shows that the camera
        // follows him.
        Assert.Equal(HeroBlue, play.Screen(new Rectangle(400, 240, 1, 1))[0]);
        Assert.Equal(ShieldGold, play.Screen(new Rectangle(700, 120, 1, 1))[0]);
    }

    [Theory]
    [InlineData(75, 120, Keys.Up, 75, 100)]       // boy above
    [InlineData(75, -120, Keys.Down, 75, -100)]   // boy below
    [InlineData(200, 0, Keys.Right, 250, 0)]      // snake charmer on the right
    [InlineData(200, 0, Keys.Left, 175, 0)]       // boy on the left
    [InlineData(20, 300, Keys.Left, 5, 300)]      // edges of the walkable backgrounds
    [InlineData(480, 300, Keys.Right, 495, 300)]
    [InlineData(0, -830, Keys.Up, 0, -845)]
    [InlineData(100, 480, Keys.Down, 100, 495)]
    public void NpcsAndTheEdgeOfTheBackgroundsStopTheHero(float x, float y, Keys key, float stopX, float stopY)
    {
        // Twelve frames at 5 pixels could move the hero 60, so a smaller move proves the stop.
        // From (20, 300) going left, he stops at 5 after three steps.
        using var play = new Play().Walk(x, y);
        play.Hold(12, key);
        Assert.Equal(new Vector2(stopX, stopY), play.Hero.position);
    }

    [Fact]
    public void WalkingOntoTheMousePutsItInTheInventoryBar()
    {
        using var play = new Play().Walk(100, 290);
        // Going down raises y, so two frames from 290 reach 300 and the mouse is not yet taken.
        // Six more frames bring the hero onto it.
        play.Hold(2, Keys.Down);
        Assert.Empty(play.Hero.Inventory);
        play.Hold(6, Keys.Down);
        Assert.Equal([play.mouse], play.Hero.Inventory);
        Assert.True(play.mouse.isPickedUp);
        Assert.False(play.mouse.Placement.Intersects(play.Hero.Placement));
        // Grey at (10, 10) is the inventory bar being drawn.
        Assert.Equal(new Color(138, 138, 138), play.Screen(new Rectangle(10, 10, 1, 1))[0]);
    }

    [Fact]
    public void EnterBesideAnNpcOpensItsDialogueNAdvancesAndEscapeLeaves()
    {
        using var play = new Play().Walk(75, 100);
        var dialogues = play.Get<Dialogues>("dialogues");
        play.Frame(Keys.Enter);
        Assert.Equal(GameStates.TALKING, Play.State);
        // Holding N for three frames advances the line only once, to index 1.
        play.Hold(3, Keys.N);
        Assert.Equal(1, dialogues.idx);
        play.Frame();
        play.Frame(Keys.Escape);
        Assert.Equal(GameStates.WALKING, Play.State);
        // Leaving with Escape resets the dialogue index to 0.
        Assert.Equal(0, dialogues.idx);
    }

    [Fact]
    public void StoneOneHandsOverItsGemOnceAndStoneTwoHasNothingToSay()
    {
        using var play = new Play().Walk(150, -110);
        play.Talk("stone1");
        Assert.Equal(GameStates.WALKING, Play.State);
        Assert.Equal([play.gem], play.Hero.Inventory);
        // Holding Enter beside the stone again hands over nothing, so the hero still has one item.
        play.Hold(2, Keys.Enter);
        Assert.Equal(GameStates.WALKING, Play.State);
        Assert.Single(play.Hero.Inventory);

        play.Hero.position = new Vector2(150, -260);
        // The second stone opens a conversation that ends on the next frame.
        play.Frame(Keys.Enter);
        Assert.Equal(GameStates.TALKING, Play.State);
        play.Frame();
        Assert.Equal(GameStates.WALKING, Play.State);
    }

    [Fact]
    public void AfterTheLastLineTheKeysDecideWhatToDo()
    {
        using var play = new Play().Walk(75, 100);
        var boy = play.Talk("boy");
        Assert.Equal(GameStates.DECIDING, Play.State);
        play.Press(Keys.D1);
        Assert.Equal(GameStates.DECIDING, Play.State);
        play.Press(Keys.D2);
        Assert.Equal(GameStates.TALKING, Play.State);
        Assert.Equal(0, play.Get<Dialogues>("dialogues").idx);
        while (Play.State == GameStates.TALKING) play.Press(Keys.N);
        // Threatening the boy costs 100 and adds a reply line. The next N sends him off to (-2000,
        // -2000).
        play.Press(Keys.D3);
        Assert.Equal(-100, play.Hero.reputation);
        Assert.Equal(GameStates.TALKING, Play.State);
        Assert.Equal("Hey! Why are you being so mean to me?", boy.sentences[play.Get<Dialogues>("dialogues").idx]);
        play.Press(Keys.N);
        Assert.Equal(GameStates.WALKING, Play.State);
        Assert.Equal(new Vector2(-2000, -2000), boy.position);
    }

    [Fact]
    public void ThreateningCostsFiftyOncePerNpcAndEscapeWinsOverOtherKeys()
    {
        using var play = new Play().Walk(450, 0);
        var charmer = play.Talk("snakeCharmer");
        play.Press(Keys.D3);
        Assert.Equal(-50, play.Hero.reputation);
        play.Press(Keys.N);
        Assert.Equal(GameStates.DECIDING, Play.State);
        // A second threat leaves reputation at -50 and adds no sentence, so the charmer keeps 5.
        play.Press(Keys.D3);
        Assert.Equal(-50, play.Hero.reputation);
        Assert.Equal(5, charmer.sentences.Count);
        // Escape and 2 in the same frame end the talk rather than restarting it.
        play.Frame(Keys.D2, Keys.Escape);
        Assert.Equal(GameStates.WALKING, Play.State);
    }

    [Fact]
    public void GivingTheMouseFeedsTheSnakeWhichThenVanishes()
    {
        // This start must leave the mouse with the hero, since it is handed over below.
        using var play = new Play().Walk(100, 350);
        play.Hero.position = new Vector2(450, 0);
        var charmer = play.Talk("snakeCharmer");
        play.Press(Keys.D1);
        Assert.Equal(GameStates.CHOOSE_ITEM, Play.State);
        // B picks nothing while choosing an item, and A gives the mouse.
        play.Press(Keys.B);
        Assert.Equal(GameStates.CHOOSE_ITEM, Play.State);
        play.Frame(Keys.A);
        Assert.Equal(GameStates.ITEM_TEXT, Play.State);
        Assert.Equal([play.mouse], charmer.Inventory);
        Assert.Empty(play.Hero.Inventory);
        Assert.Equal(50, play.Hero.reputation);
        // The reply's drawn ink must match the font's measured width within 3 pixels.
        Assert.InRange(InkWidth(play, new Rectangle(250, 193, 550, 14)) - play.neucha.MeasureString(charmer.afterGivingItem[0]).X, -3, 3);
        play.Frame();
        play.Press(Keys.N);
        Assert.Equal(GameStates.WALKING, Play.State);
        // After the reply, the snake is moved to (-1000, 2000).
        Assert.Equal(new Vector2(-1000, 2000), play.Get<NPC>("snake").position);
    }

    [Fact]
    public void TheWitchTradesHerPotionForTheGem()
    {
        using var play = new Play().Walk(150, -110);
        play.Talk("stone1");
        play.Hero.position = new Vector2(500, 400);
        var witch = play.Talk("witch");
        play.Press(Keys.D1);
        play.Frame(Keys.A);
        Assert.Equal([play.gem], witch.Inventory);
        Assert.Equal([play.potion], play.Hero.Inventory);
        Assert.Equal(50, play.Hero.reputation);
        Assert.InRange(InkWidth(play, new Rectangle(350, 293, 450, 14)) - play.neucha.MeasureString(witch.afterGivingItem[1]).X, -3, 3);
    }

    [Theory]
    [InlineData("boy", "mouse", -100)]
    [InlineData("boy", "gem", 50)]
    [InlineData("boy", "potion", 100)]
    [InlineData("witch", "mouse", 50)]
    [InlineData("witch", "gem", 50)]
    [InlineData("witch", "potion", -50)]
    [InlineData("snake", "mouse", 50)]
    [InlineData("snakeCharmer", "gem", 50)]
    [InlineData("snakeCharmer", "potion", 0)]
    public void EachItemChangesTheReputationOncePerNpc(string npc, string item, int change)
    {
        using var play = new Play().Walk(400, 240);
        // The item field is read by name through reflection and put straight into the NPC's
        // inventory. Three frames later the reputation has changed by the given amount exactly
        // once.
        play.Get<NPC>(npc).Inventory.Add((Item)typeof(Game1).GetField(item)!.GetValue(play)!);
        play.Hold(3);
        Assert.Equal(change, play.Hero.reputation);
    }

    [Theory]
    [InlineData(200, 240, 230, 140)]
    [InlineData(250, 90, 90, 122)]
    [InlineData(-250, 58, 10, 10)]
    public void ReachingHomeShowsTheEndingForTheScoreAndDeleteQuits(int reputation, int r, int g, int b)
    {
        using var play = new Play().Walk(200, -395);
        // Three frames up from (200, -395) reach home and end the game.
        play.Hold(3, Keys.Up);
        Assert.Equal(GameStates.GAME_OVER, Play.State);
        play.Hero.reputation = reputation;
        play.Frame();
        // The colour of the ending screen depends on the reputation set here. Delete then makes
        // the game exit.
        Assert.Equal(new Color(r, g, b), play.Screen(new Rectangle(5, 5, 1, 1))[0]);
        play.Frame(Keys.Delete);
        Assert.True(play.Exiting);
    }
}
