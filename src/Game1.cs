using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace WindowsGame1
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        Background background1;
        Didi didi;
        Life lifebar;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            Window.Title = "上下左右鍵移動,空白鍵丟球!!";

        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // These objects are built here because the GraphicsDevice and its Viewport already
            // exist before Initialize, and Didi reads the viewport in its constructor.
            background1 = new Background(this, Content.Load<Texture2D>("Background"));
            didi = new Didi(this, Content.Load<Texture2D>("didi"), Content.Load<Texture2D>("dexter"), Content.Load<Texture2D>("bomb"));
            lifebar = new Life(this, Content.Load<SpriteFont>("ya"));
            // lifebar is not in Components, so base.Initialize does not initialize it. Its render
            // target must exist before the first Draw.
            lifebar.Initialize();
            // This uses integer division. With an 800 px window, 800/7 - 200/7 = 114 - 28 = 86.
            lifebar.Pos = new Vector2(graphics.GraphicsDevice.Viewport.Width / 7 - lifebar.barWidth / 7, 10);
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Every Draw fetches the SpriteBatch from Services and returns early without it.
            // LoadContent runs inside base.Initialize, after the objects above exist.
            this.Services.AddService(typeof(SpriteBatch), spriteBatch);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
            if (gamePadState.Buttons.Back == ButtonState.Pressed)
                this.Exit();

            background1.Update(gameTime);
            didi.Update(gameTime);

            // The flags hold for one Update only, so each Update changes the score by at most -1
            // and +5, however many rocks were hit. The score is clamped only in Life.Draw.
            if (didi.touchDex) lifebar.score--;
            if (didi.bulletHit) lifebar.score += 5;



            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // This order sets the layering: background, then player, rocks and explosions, then
            // the bar on top. Each draws in its own Begin/End.
            background1.Draw(gameTime);

            didi.Draw(gameTime);
            lifebar.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
