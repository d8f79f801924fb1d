/*
 * Draws a score bar with its value as text. Initialize makes a 1×1 white render target that Draw
 * stretches and tints into rectangles, so Initialize must run before Draw. Draw clamps score into
 * 0..max, paints a full-width bar in BackColor, lays a bar in ForColor over it with a width
 * proportional to score, then centres the score text below.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public class Life : DrawableGameComponent
    {
        private Game game;
        RenderTarget2D Texture_Bar;
        SpriteFont Font1;

        public Vector2 Pos = Vector2.Zero;
        public int max = 200, score = 200;
        public Color ForColor = Color.Yellow;//進度條顏色  
        public Color BackColor = Color.Green;//進度條顏色  
        public int barWidth = 200;//進度條寬度  
        public int barHeight = 17;//進度條高的  
        public Life(Game game, SpriteFont Font1)
            :base(game)
        {
            this.game = game;
            this.Font1 = Font1;
        }

        public override void Initialize()
        {
            // White so the tint passed to Draw becomes the bar colour, and 1×1 so the scale vector
            // equals the bar size in pixels.
            Texture_Bar = new RenderTarget2D(game.GraphicsDevice, 1, 1);//設定成接近無限小的大小，而不設定成 0  
            game.GraphicsDevice.SetRenderTarget(Texture_Bar);
            game.GraphicsDevice.Clear(Color.White);
            // Setting null sends drawing back to the back buffer.
            game.GraphicsDevice.SetRenderTarget(null);
            base.Initialize();
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sBatch = base.Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            if (sBatch == null) return;

            // Writes the clamped value back, so score stays in range for Game1 too.
            score = MathHelper.Clamp(score, 0, max);//限制數值的範圍

            // The foreground width is barWidth * score / max in integers, multiplied first; a
            // score of 150 out of 200 gives 150 pixels, and max must not be 0.
            sBatch.Begin();
            //畫進度條的背景，也就是寬度為 barWidth，顏色為 BackColor 的長方形  
            sBatch.Draw(Texture_Bar, Pos, null, BackColor, 0, Vector2.Zero, new Vector2(barWidth, barHeight), SpriteEffects.None, 0);
            //依據目前的 score 大小，畫出表現進度的那條進度  
            sBatch.Draw(Texture_Bar, Pos, null, ForColor, 0, Vector2.Zero, new Vector2(barWidth * score / max, barHeight), SpriteEffects.None, 0);

            string ShowStr = "Your score: " + Convert.ToString(score);

            // Half the measured text size, used as the origin, centres the string on FontPos,
            // which is the bar's middle, 20 pixels below its bottom.
            Vector2 Origin = Font1.MeasureString(ShowStr) / 2;
            Vector2 FontPos = new Vector2(Pos.X + (barWidth / 2f),
                Pos.Y + barHeight + 20);
            sBatch.DrawString(Font1, ShowStr, FontPos, Color.White, 0, Origin, 1.0f, SpriteEffects.None, 0);
            sBatch.End();

            base.Draw(gameTime);

        }
    }
}
