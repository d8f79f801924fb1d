/*
 * Runs the real game loop through a subclass that calls test callbacks around each Update and
 * hands each drawn frame's pixels to a test. The tests push input into SDL's own event queue and
 * attach a virtual joystick, so the game reads it as it would from real devices. They read private
 * game state by reflection through Get. Each test sets Before, After and Drawn before calling Run,
 * which returns when Before returns false, when the game exits itself, or after 1000 updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace WindowsGame1.Tests
{
    /// <summary>
    /// The real Game1 under Game.Run(). A test acts in Before (false ends the game) and looks in
    /// After each Update, and in Drawn at the pixels of each frame, drawn over magenta.
    /// </summary>
    class Played : Game1
    {
        /// <summary>
        /// The number of Updates run so far: Before sees 0 on the first Update, and After sees 1.
        /// </summary>
        public int Frame;
        public Func<bool> Before = () => true;
        public Action After = () => { };
        public Action<Color[]> Drawn;
        /// <summary>
        /// Set once the game has been asked to exit, so any Update or Draw that still runs
        /// afterwards calls no test callback.
        /// </summary>
        bool done;

        protected override void Update(GameTime gameTime)
        {
            if (done) return;
            // The 1000-update cap stops a test whose end condition never comes true; its final
            // assertions then fail instead of hanging.
            if (Frame == 1000 || !Before())
            {
                done = true;
                Exit();
                return;
            }
            // This is incremented before base.Update, so After sees the number of the Update that
            // just ran.
            Frame++;
            base.Update(gameTime);
            After();
        }

        protected override void Draw(GameTime gameTime)
        {
            if (Drawn == null || done)
            {
                base.Draw(gameTime);
                return;
            }
            // Magenta marks every pixel the game left undrawn.
            GraphicsDevice.Clear(Color.Magenta);
            base.Draw(gameTime);
            // The buffer is sized for an 800×480 back buffer, and the tests index pixels as y *
            // 800 + x.
            Color[] pixels = new Color[800 * 480];
            GraphicsDevice.GetBackBufferData(pixels);
            Drawn(pixels);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // MonoGame deletes a disposed game's GL context in the next game's loop, after SDL has
            // closed the display that context belonged to, which crashes Mesa: drop it here.
            ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }
    }

    public class GameTests
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_PushEvent(byte[] sdlEvent);
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int index);

        /// <summary>Sends a key as the keyboard does: an SDL_KEYDOWN or SDL_KEYUP event.</summary>
        static void Key(Keys key, bool down)
        {
            // Only Space and the four arrows have a mapping. The arrows get consecutive scancodes
            // from their order in the array: Right is 79, Left 80, Down 81 and Up 82.
            int scancode = key == Keys.Space ? 44 : 79 + Array.IndexOf(new[] { Keys.Right, Keys.Left, Keys.Down, Keys.Up }, key);
            // The buffer has the size of an SDL_Event: the event type is at offset 0, the pressed
            // state at 12, the scancode at 16 and the keycode at 20.
            byte[] sdlEvent = new byte[56];
            BitConverter.TryWriteBytes(sdlEvent.AsSpan(0), down ? 0x300 : 0x301);
            sdlEvent[12] = (byte)(down ? 1 : 0);
            BitConverter.TryWriteBytes(sdlEvent.AsSpan(16), scancode);
            // An arrow's keycode is its scancode with bit 30 set, as SDL derives keycodes for keys
            // that have no character.
            BitConverter.TryWriteBytes(sdlEvent.AsSpan(20), key == Keys.Space ? 32 : scancode | 1 << 30);
            SDL_PushEvent(sdlEvent);
        }

        static T Get<T>(object owner, string name)
        {
            // Played's own type would not find Game1's private fields, because reflection returns
            // no private fields of base types.
            Type type = owner is Game1 ? typeof(Game1) : owner.GetType();
            return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
        }

        static object Didi(Game1 game) => Get<object>(game, "didi");
        static Life Bar(Game1 game) => Get<Life>(game, "lifebar");
        static List<Vector2> Balls(object didi) => Get<List<Vector2>>(didi, "ballList");
        static int Explosions(object didi) => Get<IList>(Get<G2D_Sprite_Explore>(didi, "myExplore"), "myPosList").Count;

        /// <summary>
        /// The player's box has its top-left at didiPos and the size of its texture.
        /// </summary>
        static Rectangle Player(object didi)
        {
            Vector2 pos = Get<Vector2>(didi, "didiPos");
            Texture2D texture = Get<Texture2D>(didi, "TDidi");
            return new Rectangle((int)pos.X, (int)pos.Y, texture.Width, texture.Height);
        }

        static IEnumerable<Rectangle> Rocks(object didi)
        {
            Texture2D texture = Get<Texture2D>(didi, "TDex");
            foreach (object rock in Get<IList>(didi, "DexPosList"))
            {
                Vector2 center = Get<Vector2>(rock, "Position");
                // Rock positions are centers, so half the texture size is subtracted. For example,
                // a 40-wide texture centered at X 100 gives a box whose left edge is at 80.
                yield return new Rectangle((int)(center.X - texture.Width / 2), (int)(center.Y - texture.Height / 2), texture.Width, texture.Height);
            }
        }

        [Fact]
        public void Start_PlacesTheBarAndScrollsTheBackgroundOverTheWholeWindow()
        {
            using Played game = new Played();
            bool covered = false;
            // The bar's start values are checked before the first Update. The game then runs until
            // a frame shows no magenta.
            game.Before = () =>
            {
                if (game.Frame == 0)
                {
                    Assert.Equal(new Vector2(86, 10), Bar(game).Pos);
                    Assert.Equal(200, Bar(game).score);
                }
                return !covered;
            };
            // The background shifts one pixel left per Update, so after Update n its OX is -n.
            game.After = () => Assert.Equal(-game.Frame, Get<float>(Get<object>(game, "background1"), "OX"));
            game.Drawn = pixels =>
            {
                // Frames before 300 are skipped, which gives the scrolling time to run before the
                // check.
                if (game.Frame < 300) return;
                Assert.Equal(0, pixels.Count(pixel => pixel == Color.Magenta));
                covered = true;
            };
            game.Run();
            Assert.True(covered);
        }

        [Fact]
        public void Move_ArrowKeysMoveEightPixelsAndStayInsideTheWindowBelowOneHundred()
        {
            using Played game = new Played();
            var steps = new List<(KeyboardState keys, Vector2 from, Vector2 to)>();
            KeyboardState keys = default;
            Vector2 from = default;
            // Left and Up are held for 80 updates, then Right and Down until update 200. The
            // keyboard state and position are captured before each Update, so every step pairs the
            // keys with the move they caused.
            game.Before = () =>
            {
                if (game.Frame == 0) { Key(Keys.Left, true); Key(Keys.Up, true); }
                if (game.Frame == 80) { Key(Keys.Left, false); Key(Keys.Up, false); Key(Keys.Right, true); Key(Keys.Down, true); }
                keys = Keyboard.GetState();
                from = Player(Didi(game)).Location.ToVector2();
                return game.Frame < 200;
            };
            game.After = () => steps.Add((keys, from, Player(Didi(game)).Location.ToVector2()));
            game.Run();

            var leftUp = steps.Where(step => step.keys.IsKeyDown(Keys.Left)).ToList();
            Assert.Equal(new Vector2(-8, -8), leftUp[0].to - leftUp[0].from);
            // After 80 steps of 8 pixels, the player is held at X 0 and Y 100.
            Assert.Equal(new Vector2(0, 100), leftUp[^1].to);
            var rightDown = steps.Where(step => step.keys.IsKeyDown(Keys.Right)).ToList();
            Assert.Equal(new Vector2(8, 8), rightDown[0].to - rightDown[0].from);
            Rectangle player = Player(Didi(game));
            // The last Right/Down step leaves the player flush with the bottom-right corner of the
            // window.
            Assert.Equal(new Vector2(800 - player.Width, 480 - player.Height), rightDown[^1].to);
        }

        [Fact]
        public void Rocks_ATouchingRockExplodesTintsThePlayerRedForThatUpdateAndCostsOnePoint()
        {
            using Played game = new Played();
            int score = 0, explosions = 0;
            bool red = false, tintLifted = false;
            // The score and explosion count are recorded before each Update, so After can compare
            // them with the values after it.
            game.Before = () =>
            {
                score = Bar(game).score;
                explosions = Explosions(Didi(game));
                return !tintLifted;
            };
            game.After = () =>
            {
                object didi = Didi(game);
                // Only an Update in which the player touched a rock is checked: it costs exactly
                // one point, adds an explosion, and leaves no rock overlapping the player.
                if (!Get<bool>(didi, "touchDex")) return;
                Assert.Equal(score - 1, Bar(game).score);
                Assert.True(Explosions(didi) > explosions);
                Assert.DoesNotContain(Rocks(didi), rock => rock.Intersects(Player(didi)));
            };
            game.Drawn = pixels =>
            {
                Rectangle player = Player(Didi(game));
                // A pixel counts as red when it has some red and no green or blue.
                bool anyRed = Enumerable.Range(player.Top, player.Height).Any(y => Enumerable.Range(player.Left, player.Width)
                    .Any(x => pixels[y * 800 + x] is { R: > 0, G: 0, B: 0 }));
                // While touching, red is noted. On the first drawn frame without a touch after
                // that, no red may remain, and the test ends.
                if (Get<bool>(Didi(game), "touchDex")) red |= anyRed;
                else if (red)
                {
                    Assert.False(anyRed);
                    tintLifted = true;
                }
            };
            game.Run();
            Assert.True(tintLifted);
        }

        [Fact]
        public void Throw_OnePressThrowsOneBallAndARockItTouchesExplodesForFivePoints()
        {
            using Played game = new Played();
            int score = 0, explosions = 0, mostBalls = 0;
            bool hit = false;
            game.Before = () =>
            {
                object didi = Didi(game);
                // Space is held from the first Update through update 30, and at most one ball may
                // exist in that time.
                if (game.Frame == 0) Key(Keys.Space, true);
                if (game.Frame == 30)
                {
                    Assert.Equal(1, mostBalls);
                    Key(Keys.Space, false);
                }
                // A ball that flew out without a hit is thrown again.
                if (game.Frame > 30 && Balls(didi).Count == 0) Key(Keys.Space, Keyboard.GetState().IsKeyUp(Keys.Space));
                score = Bar(game).score;
                explosions = Explosions(didi);
                return game.Frame <= 30 || !hit;
            };
            game.After = () =>
            {
                object didi = Didi(game);
                mostBalls = Math.Max(mostBalls, Balls(didi).Count);
                if (!Get<bool>(didi, "bulletHit")) return;
                hit = true;
                // A hit adds five points, less one if the player touched a rock in the same
                // Update.
                Assert.Equal(score + 5 - (Get<bool>(didi, "touchDex") ? 1 : 0), Bar(game).score);
                Assert.True(Explosions(didi) > explosions);
                // Balls are treated as 16×16 boxes with their top-left at the ball position.
                Assert.DoesNotContain(Rocks(didi), rock => Balls(didi).Any(ball => rock.Intersects(new Rectangle((int)ball.X, (int)ball.Y, 16, 16))));
            };
            game.Run();
            Assert.True(hit);
        }

        [Fact]
        public void Explosion_EachAddPosPlaysTheFifteenFramesOfTheSheetThenEnds()
        {
            using Played game = new Played();
            // The whole test runs inside the first Before and drives the explosion directly, and
            // returning false ends the game before any Update.
            game.Before = () =>
            {
                G2D_Sprite_Explore explore = Get<G2D_Sprite_Explore>(Didi(game), "myExplore");
                // The sheet is 15 cells of 100×60 pixels in five columns, read row by row.
                Assert.Equal(Enumerable.Range(0, 15).Select(n => new Point(n % 5 * 100, n / 5 * 60)), Get<List<Point>>(explore, "ICON_List"));
                List<short> frames = Get<List<short>>(explore, "myCurrent_NoList");
                GameTime update = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
                explore.AddPos(new Vector2(100, 100));
                for (int i = 0; i < 5; i++) explore.Update(update);
                explore.AddPos(new Vector2(300, 200));
                for (int i = 5; i < 14; i++) explore.Update(update);
                // The first explosion has seen 14 Updates and the second 9, so each frame counter
                // starts at 0 and rises by one per Update.
                Assert.Equal(new short[] { 14, 9 }, frames);
                explore.Update(update);
                // The fifteenth Update ends the first explosion and removes its frame counter and
                // its position together.
                Assert.Equal(new short[] { 10 }, frames);
                Assert.Equal(new[] { new Vector2(300, 200) }, Get<List<Vector2>>(explore, "myPosList"));
                return false;
            };
            game.Run();
            Assert.Equal(0, game.Frame);
        }

        [Fact]
        public void ScoreBar_ShowsAScoreBelowZeroAsZeroAndAboveMaxAsMax()
        {
            using Played game = new Played();
            var shown = new List<(int score, Color barEnd)>();
            game.Before = () =>
            {
                // The score is set below zero before the first Update. After each drawn frame it
                // is set 50 above max, so the second frame shows the high end.
                if (game.Frame == 0) Bar(game).score = -3;
                return shown.Count < 2;
            };
            game.Drawn = pixels =>
            {
                Life bar = Bar(game);
                // The sampled pixel is eight rows below the bar's top, in the last column of its
                // width.
                shown.Add((bar.score, pixels[((int)bar.Pos.Y + 8) * 800 + (int)bar.Pos.X + bar.barWidth - 1]));
                bar.score = bar.max + 50;
            };
            game.Run();
            Assert.Equal((0, Color.Green), shown[0]);
            Assert.Equal((200, Color.Yellow), shown[1]);
        }

        [Fact]
        public void Exit_TheGamePadBackButtonExitsTheGame()
        {
            using Played game = new Played();
            int pad = -1;
            IntPtr joystick = IntPtr.Zero;
            game.Before = () =>
            {
                if (game.Frame == 0)
                {
                    // The virtual device has 6 axes, 15 buttons and no hats. The game reads it
                    // through SDL like any opened joystick.
                    pad = SDL_JoystickAttachVirtual(1, 6, 15, 0);
                    joystick = SDL_JoystickOpen(pad);
                }
                // The button is pressed again before every Update until the game reacts.
                SDL_JoystickSetVirtualButton(joystick, 4, 1);
                return game.Frame < 300;
            };
            try { game.Run(); }
            finally { SDL_JoystickDetachVirtual(pad); }
            // The frame must be below 300, so the game quit on its own before Before could end it.
            Assert.InRange(game.Frame, 1, 299);
        }
    }
}
