/*
 * Runs the player sprite, the rocks and the balls. Each Update moves the sprite with the arrow
 * keys inside fixed bounds, may spawn a rock at the right edge, slides the rocks left, and removes
 * any rock that touches the sprite or leaves the screen. A Space press launches a ball to the
 * right that removes every rock it overlaps. Each hit starts an explosion in the
 * G2D_Sprite_Explore, which is advanced at the end of Update and drawn after the main batch.
 * touchDex and bulletHit are cleared and set again on every Update, so Game1 reads them as events
 * of that update only.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1
{
    class Didi
    {
        const int didiSpeed = 8;//方向鍵移動速度  
        const int ballSpeed = 6;//黑球移動速度  
        const float rockRotateSpeed = 0f;//石頭增加的歪度  
        const int dexSpeed = 6;//隕石移動速度 

        Game game;

        GraphicsDevice device;

        Texture2D TDidi;
        Texture2D TDex;
        Texture2D TBall;

        SpriteBatch sBatch;
        Vector2 didiPos;//didi位置  
        Vector2 dexOrigin;//隕石中心點  
        /// <summary>
        /// Keyboard state from the previous Update; comparing it with the current one makes Space
        /// act on the press, not while it is held.
        /// </summary>
        KeyboardState lastKeyboard;

        G2D_Sprite_Explore myExplore;  //存放黑爆炸集合

        public bool touchDex = false;//是否碰到隕石  

        List<Vector2> ballList = new List<Vector2>();//存放丟石集合  
        public bool bulletHit = false;//是否擊中隕石  
        #region usual
        private class Dex
        {
            public Vector2 Position;
            public float Rotation;
        }

        List<Dex> DexPosList = new List<Dex>();//存放隕石集合

        /// <summary>
        /// Chance per Update that a rock spawns; at 0.3, about three rocks appear every ten
        /// updates.
        /// </summary>
        float dexChance = 0.3f;

        Random random = new Random();
        #endregion

        //建構函式  
        public Didi(Game game, Texture2D didiTexture, Texture2D dexTexture, Texture2D ballTexture)
        {
            this.game = game;
            device = game.GraphicsDevice;
            TDidi = didiTexture;
            TDex = dexTexture;
            TBall = ballTexture;

            Viewport viewport = device.Viewport;
            // Starts horizontally centred, with its bottom edge 100 pixels above the viewport
            // bottom.
            didiPos.X = viewport.Width / 2 - didiTexture.Width / 2;
            didiPos.Y = viewport.Height - didiTexture.Height - 100;//didi位置初始化  
            // Texture centre, used as the draw origin, so a rock's Position is its centre; the
            // collision rectangles below subtract half the size to match.
            dexOrigin = new Vector2(dexTexture.Width / 2, dexTexture.Height / 2);
            // The explosion sheet is cut into 5 columns and 3 rows, giving 15 frames.
            myExplore = new G2D_Sprite_Explore(game, game.Content.Load<Texture2D>("Special2"), 5, 3);
        }

        public void Update(GameTime gameTime)
        {
            #region 方向鍵移動

            KeyboardState k = Keyboard.GetState();
            // Left is tested first, so with Left and Right both held the sprite moves left; Up
            // beats Down in the same way.
            if (k.IsKeyDown(Keys.Left))
            {
                didiPos.X -= didiSpeed;
            }
            else if (k.IsKeyDown(Keys.Right))
            {
                didiPos.X += didiSpeed;
            }

            if (k.IsKeyDown(Keys.Up))
            {
                didiPos.Y -= didiSpeed;
            }
            else if (k.IsKeyDown(Keys.Down))
            {
                didiPos.Y += didiSpeed;
            }
            #endregion

            #region 限制方形移動位置
            didiPos.X = MathHelper.Clamp(didiPos.X, 0, device.Viewport.Width - TDidi.Width);
            // The top limit is 100, not 0, so the sprite never enters the top 100 pixels.
            didiPos.Y = MathHelper.Clamp(didiPos.Y, 100, device.Viewport.Height - TDidi.Height);
            #endregion

            #region 隕石移動
            //dexChance決定出現頻率  
            if (random.NextDouble() < dexChance)
            {
                float x = (float)random.NextDouble() * (device.Viewport.Width - TDex.Width);
                // y runs from 0 to the viewport height minus the rock height; the rock is then
                // placed 30 pixels lower, with its centre on the right edge.
                float y = (float)random.NextDouble() * (device.Viewport.Height - TDex.Height);
                Dex dex = new Dex();
                dex.Position = new Vector2(device.Viewport.Width, (y + 30));
                DexPosList.Add(dex);
            }

            Rectangle DidiRectangle = new Rectangle
                ((int)didiPos.X, (int)didiPos.Y, TDidi.Width, TDidi.Height);//didi碰撞矩形  
            touchDex = false;//是否碰到隕石初始化

            // Walking backwards lets RemoveAt drop the current rock without skipping the next one.
            for (int i = DexPosList.Count - 1; i >= 0; i--)
            {
                DexPosList[i].Position = new Vector2
                    (DexPosList[i].Position.X - dexSpeed, DexPosList[i].Position.Y);
                DexPosList[i].Rotation += rockRotateSpeed;
                Rectangle DexRectangle = new Rectangle
                    ((int)(DexPosList[i].Position.X - TDex.Width / 2),
                        (int)(DexPosList[i].Position.Y - TDex.Height / 2), TDex.Width, TDex.Height);
                //是否有交集

                if (DidiRectangle.Intersects(DexRectangle))
                {
                    // A rock that touches the sprite becomes an explosion at its centre. A rock
                    // that doesn't is dropped once its centre passes -Width/2, when it has fully
                    // left the screen.
                    myExplore.AddPos(DexPosList[i].Position);
                    touchDex = true;
                    DexPosList.RemoveAt(i);
                }
                else if (DexPosList[i].Position.X < -TDex.Width / 2)
                    DexPosList.RemoveAt(i);
            }
            #endregion

            #region Ball Action(丟黑球動作)
            // Rising edge only: one ball per press.
            if (lastKeyboard.IsKeyUp(Keys.Space)&&  k.IsKeyDown(Keys.Space))
            {
                // The ball starts centred on the sprite horizontally; its Y is the sprite's top,
                // minus half the ball height, plus 70.
                Vector2 ballPos = new Vector2
                ((int)didiPos.X + TDidi.Width / 2 - TBall.Width / 2,
                (int)didiPos.Y - TBall.Height / 2 + 70);
                ballList.Add(ballPos);
            }

            // Saved after the Space check so the next Update compares against this one.
            lastKeyboard = k;

            bulletHit = false;//是否擊中隕石
            for (int i = ballList.Count - 1; i >= 0; i--)
            {
                ballList[i] = new Vector2(ballList[i].X + ballSpeed, ballList[i].Y);

                // A ball is dropped once its left edge passes the viewport's right edge.
                if (ballList[i].X > device.Viewport.Width)
                {
                    ballList.RemoveAt(i);
                }
                else
                {
                    Rectangle ballRectangle = new Rectangle
                        ((int)ballList[i].X, (int)ballList[i].Y, TBall.Width, TBall.Height);

                    // A hit does not remove the ball, so it can destroy several rocks in this and
                    // later updates; bulletHit is a single flag, so Game1 counts all hits in one
                    // update as one +5.
                    for (int j = DexPosList.Count - 1; j >= 0; j--)
                    {
                        Rectangle DexRectangle = new Rectangle(
                        (int)(DexPosList[j].Position.X - TDex.Width / 2),
                        (int)(DexPosList[j].Position.Y - TDex.Height / 2), TDex.Width, TDex.Height);

                        if (ballRectangle.Intersects(DexRectangle))
                        {
                            myExplore.AddPos(DexPosList[j].Position);
                            DexPosList.RemoveAt(j);
                            bulletHit = true;
                        }
                    }
                }
            }
            #endregion

            myExplore.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            sBatch = game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            if (sBatch == null) return;

            // BackToFront sorts by layer depth; the sprite and the balls use the default depth 0,
            // and each later rock gets 0.001 more, so rocks added later sit further back.
            sBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            //didi改成碰到隕石會變成紅色  
            if (touchDex) sBatch.Draw(TDidi, didiPos, Color.Red);
            else sBatch.Draw(TDidi, didiPos, Color.White);

            foreach (Vector2 v in ballList)//畫出小球  
                sBatch.Draw(TBall, v, Color.White);

            float Layerdepth = 0;
            foreach (Dex f in DexPosList)//畫隕石  
            {
                sBatch.Draw(TDex, f.Position, null, Color.White,
                f.Rotation, dexOrigin, 1.0f, SpriteEffects.None, Layerdepth);
                Layerdepth += .001f;
            }

            sBatch.End();
            // Explosions use their own Begin/End after this batch ends, so they are drawn over the
            // sprite and the rocks.
            myExplore.Draw(gameTime);
        }
    }
}
