using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using QuameRio;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The real Game1, run one Update and Draw at a time with the keys a player holds; Draw goes into
/// a render target so tests can read what the window shows.
/// </summary>
sealed class Play : Game1
{
    static readonly MethodInfo SetKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic)!;
    RenderTarget2D? target;

    public Play()
    {
        IsFixedTimeStep = false;
        InactiveSleepTime = TimeSpan.Zero;
        Frame();
    }

    public static GameStates State => (GameStates)currentGameState;
    public Hero Hero => Get<Hero>("hero");
    public bool Exiting => (int)Platform.GetType().GetField("_isExiting", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Platform)! > 0;
    object Platform => typeof(Game).GetField("Platform", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(this)!;

    public T Get<T>(string field) => (T)typeof(Game1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(this)!;

    public void Frame(params Keys[] keys)
    {
        SetKeys.Invoke(null, [new List<Keys>(keys)]);
        RunOneFrame();
    }

    public void Hold(int frames, params Keys[] keys)
    {
        for (var i = 0; i < frames; i++) Frame(keys);
    }

    /// <summary>Presses and releases each key in turn.</summary>
    public void Press(params Keys[] keys)
    {
        foreach (var key in keys) { Frame(key); Frame(); }
    }

    /// <summary>Passes the three title screens and puts the hero at (x, y).</summary>
    public Play Walk(float x, float y)
    {
        Press(Keys.Enter, Keys.Enter, Keys.Enter);
        Hero.position = new Vector2(x, y);
        Frame();
        return this;
    }

    /// <summary>Talks to the NPC beside the hero and reads all its lines.</summary>
    public NPC Talk(string npc)
    {
        Frame(Keys.Enter);
        Frame();
        var character = Get<NPC>(npc);
        while (State == GameStates.TALKING) Press(Keys.N);
        return character;
    }

    protected override void Draw(GameTime gameTime)
    {
        target ??= new RenderTarget2D(GraphicsDevice, SCREENWIDTH, SCREENHEIGHT);
        GraphicsDevice.SetRenderTarget(target);
        base.Draw(gameTime);
        GraphicsDevice.SetRenderTarget(null);
    }

    public Color[] Screen(Rectangle area)
    {
        var pixels = new Color[area.Width * area.Height];
        target!.GetData(0, area, pixels, 0, pixels.Length);
        return pixels;
    }
}
