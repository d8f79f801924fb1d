/*
 * Plays sprite-sheet explosions at any number of positions at once. The constructor cuts the
 * texture into a grid of equal cells and lists their top-left corners row by row. AddPos starts an
 * explosion at frame 0. Update moves every running explosion one frame forward each time more than
 * FrameSpeed milliseconds have built up, and drops those past the last frame. Draw shows each
 * explosion's current cell centred on its position. Positions and frame numbers live in two lists
 * that share indices and are added and removed together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    public class G2D_Sprite_Explore : DrawableGameComponent
    {
        Texture2D texture;

        /// <summary>
        /// Top-left corner of each frame in row-major order; e.g. a 500×300 sheet with col 5 and
        /// row 3 has 100×100 cells, and frame 7 starts at (200, 100).
        /// </summary>
        List<Point> ICON_List = new List<Point>();//受處理影像的啦一的位置  

        Point ICON_Size = new Point();//小圖的大小  
        /// <summary>
        /// Milliseconds since the last frame step.
        /// </summary>
        double ElapsedTime = 0;//計時  

        // 更改 FrameSpeed 可以改變爆炸圖的播放速度  
        public double FrameSpeed = 10;

        /// <summary>
        /// Scales only the destination rectangle; the source cell is unchanged.
        /// </summary>
        public double scale = 1.0;//放大倍率

        public byte alpha = 255;//透明度

        //!!列與行都是從 0 開始  

        List<Vector2> myPosList = new List<Vector2>();
        /// <summary>
        /// Current frame index of the explosion at the same index in myPosList.
        /// </summary>
        List<short> myCurrent_NoList = new List<short>();

        // ------------ 依照與影像內容的對照來決定要傳入什麼數值 ------------- 

        // game 指的是 Game1 這個類別的執行個體  
        // texture 指的是爆炸圖  
        // col 爆炸圖中的爆炸總行數  
        // row 爆炸圖中的爆炸總列數  

        public void AddPos(Vector2 pos)
        {
            myPosList.Add(pos);
            myCurrent_NoList.Add(0);
        }

        /// <summary>
        /// Number of frames in the sheet (col × row), not the number of running explosions.
        /// </summary>
        public int Count
        {
            get { return this.ICON_List.Count; }
        }

        public G2D_Sprite_Explore(Game game, Texture2D texture, short col, short row) :
            base(game)
        {
            this.texture = texture;
            Point ICON_POS = new Point();
            // Integer division, so any leftover pixels at the right or bottom are never used.
            this.ICON_Size.X = texture.Width / col;
            this.ICON_Size.Y = texture.Height / row;

            // 依照影像內容的特性來傳入圖片左上角的位置  
            // row 決定 Y 的總數量  
            // col 決定 X 的總數量  
            for (int Y = 0; Y < row; Y++)
            {
                for (int X = 0; X < col; X++)
                {
                    ICON_POS.X = X * ICON_Size.X;
                    ICON_POS.Y = Y * ICON_Size.Y;
                    ICON_List.Add(ICON_POS);
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // The counter resets to 0 rather than subtracting FrameSpeed, so extra time is
            // dropped; with updates 16.7 ms apart and FrameSpeed 10, every update steps one frame,
            // so 15 frames take 15 updates.
            ElapsedTime = ElapsedTime + gameTime.ElapsedGameTime.TotalMilliseconds;
            //當 ElapsedTime 的時間大於 FrameSpeed 才動作  
            if (ElapsedTime > FrameSpeed)
            {
                //ElapsedTime 一超過 FrameSpeed，就歸零  
                ElapsedTime = 0;
                //用迴圈方式一次把每個（已被 AddPos 過的）位置設定到要處理的 ICON_List 的下一張圖片。  
                for (int i = myCurrent_NoList.Count - 1; i >= 0; i--)
                {
                    myCurrent_NoList[i]++;
                    if (myCurrent_NoList[i] >= ICON_List.Count)
                    {
                        // The reverse loop, plus removal from both lists at i, keeps positions and
                        // frame numbers paired.
                        myCurrent_NoList.RemoveAt(i);
                        myPosList.RemoveAt(i);
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle P_Rec;
            SpriteBatch sBatch =
                base.Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            if (sBatch == null) return;

            sBatch.Begin();
            //下列就是分階段畫出每個爆炸畫面  
            for (int i = 0; i < myPosList.Count; i++)
            {
                //自訂要畫進哪個矩時類型  
                P_Rec.Width = (int)(ICON_Size.X * scale);
                P_Rec.Height = (int)(ICON_Size.Y * scale);

                //假如你使用 texture 畫出來的
                //  記得再把它設回 ICON_Size.X 喔  
                P_Rec.X = (int)myPosList[i].X - (P_Rec.Width / 2);
                P_Rec.Y = (int)myPosList[i].Y - (P_Rec.Height / 2);
                Rectangle ICON_Rec;
                // 設定每一次只取出一個畫面。  
                ICON_Rec.Width = ICON_Size.X;
                ICON_Rec.Height = ICON_Size.Y;
                // The source is the single cell for this explosion's current frame.
                ICON_Rec.X = ICON_List[myCurrent_NoList[i]].X;
                ICON_Rec.Y = ICON_List[myCurrent_NoList[i]].Y;
                sBatch.Draw(texture, P_Rec, ICON_Rec, new Color(255, 255, 255, (int)alpha), 0, Vector2.Zero, SpriteEffects.None, 1);
            }
            sBatch.End();

            base.Draw(gameTime);
        }

    }
}
