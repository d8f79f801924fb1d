/*
 * Scrolls a tiled background to the left. Update moves the horizontal offset OX one pixel per
 * call, and Draw fills the viewport with copies of the texture shifted by that offset, using the
 * SpriteBatch that Game1 registers as a service.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    class Background
    {
        Game game;

        GraphicsDevice device;   //顯卡  
        Texture2D BG_Texture;    //背景圖檔  
        SpriteBatch sBatch;      //劇團  

        private float OX = 0;
        private float OY = 0;    //左上角xy座標  

        public Background(Game game, Texture2D texture)
        {
            this.game = game;
            device = game.GraphicsDevice;
            BG_Texture = texture;
        }

        public void Update(GameTime gameTime)
        {
            // OX keeps falling without bound; Draw only uses its remainder by the texture width.
            OX -= 1;
        }

        public void Draw(GameTime gameTime)
        {
            sBatch = this.game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            if (sBatch == null) return;

            //圖片貼到螢幕執行要做的  
            int width = device.Viewport.Width;
            int height = device.Viewport.Height;

            sBatch.Begin(SpriteSortMode.Immediate,BlendState.AlphaBlend);

            for (int i = -1; i <= width / BG_Texture.Width; i++)
                for (int j = -1; j <= height / BG_Texture.Height; j++)
                {
                    // C# % keeps the sign, so the offset stays in (-Width, 0]; e.g. Width 300 and
                    // OX -350 give -50, tiles at -50, 250 and 550, covering an 800-pixel viewport.
                    Vector2 tilePos = new Vector2(i * BG_Texture.Width + OX % BG_Texture.Width,
                        j * BG_Texture.Height + OY % BG_Texture.Height);

                    sBatch.Draw(BG_Texture, tilePos, Color.White);
                }
            sBatch.End();
        }

    }
}
