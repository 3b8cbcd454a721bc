/*
 * Opens the game window and drives the sudoku board from its load, update and render events. On
 * load, the digit font is measured to size the board and the window is fitted around it. Each
 * update advances input and the board, and on R it clears any running end-game and makes a new
 * puzzle. Each render draws a gradient background, then the board, in pixel coordinates.
 */
using System;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using System.Drawing;
using QuickFont;
using QuickFont.Configuration;
using My = MELNEDOR.MyConvenience;

namespace Sudoku
{
    /// <summary>
    /// Starts the game: makes the window, hands it to Game and runs it at 60 updates a second.
    /// </summary>
    static class Program
    {
        public static GameWindow window;

        static void Main()
        {
            window = new GameWindow();
            new Game(window);
            window.Run(60);
        }
    }

    class Game
    {
        /// <summary>
        /// Pixel margin left around the board on each side.
        /// </summary>
        public static int border = 20;
        public GameWindow window;

        GameBoard board;

        public Game(GameWindow window)
        {
            this.window = window;
            window.Load += window_Load;
            window.RenderFrame += window_RenderFrame;
            window.UpdateFrame += window_UpdateFrame;

            My.Initialize(window);
        }

        void window_Load(object sender, EventArgs e)
        {
            QFont font = new QFont("Content/Fonts/Default.ttf", 40);

            // The tile size is the largest width or height over the digits 0–9, rounded up to
            // even. For example, a widest digit of 23 px and a tallest of 37 px give 37, which
            // becomes 38.
            int size = 0;
            for (int i = 0; i <= 9; i++)
            {
                SizeF s = font.Measure(i.ToString());
                if (s.Width > size)
                    size = (int)s.Width;
                if (s.Height > size)
                    size = (int)s.Height;
            }
            if (size % 2 == 1)
            {
                size += 1;
            }

            // Each tile takes size + spacing, with one extra spacing at the end. Size 38, spacing
            // 4 and WIDTH 9 would give 42 * 9 + 4 = 382 px.
            board = new GameBoard(new Rectangle(border, border, (size + GameBoard.spacing) * GameBoard.WIDTH + GameBoard.spacing,
                (size + GameBoard.spacing) * GameBoard.HEIGHT + GameBoard.spacing));

            // Adds the border on both sides and 100 px more below the board.
            window.ClientSize = new Size(board.gameRec.Width + border*2, board.gameRec.Height + border*2 + 100);
        }

        void window_UpdateFrame(object sender, FrameEventArgs e)
        {
            My.Update();


            board.Update(e.Time);

            if (My.KeyPress(Key.R))
            {
                // The end-game bodies are destroyed only while the animation runs, so pressing R
                // mid-animation stops it before the new puzzle.
                if (board.endGame.running)
                {
                    board.endGame.Reset();
                }
                board.CreatePuzzle(false);
            }

            My.UpdateAfter();
        }

        void window_RenderFrame(object sender, FrameEventArgs e)
        {
            GL.ClearColor(Color.Gray);
            GL.Clear(ClearBufferMask.ColorBufferBit);

            // With top at 0 and bottom at Height, y grows downward in pixels, which the board and
            // the end-game's positive gravity rely on.
            Matrix4 projection = Matrix4.CreateOrthographicOffCenter(0, window.Width, window.Height, 0, 0f, 1f);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref projection);
            GL.Viewport(0, 0, window.ClientSize.Width, window.ClientSize.Height);
            
            GL.Enable(EnableCap.Texture2D);
            GL.Enable(EnableCap.Blend);
            GL.Disable(EnableCap.DepthTest);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.BindTexture(TextureTarget.Texture2D, board.dot.Id);
            // The quad's top vertices are dark blue and its bottom ones near-black, so the colours
            // blend into a vertical gradient.
            GL.Begin(PrimitiveType.Quads);
            GL.Color3(Color.DarkBlue);
            GL.Vertex2(0, 0);
            GL.Vertex2(window.Width, 0);
            GL.Color3(Color.FromArgb(5, 5, 25));
            GL.Vertex2(window.Width, window.Height);
            GL.Vertex2(0, window.Height);
            GL.End();

            board.Draw();

            GL.Flush();
            window.SwapBuffers();
        }
    }
}
