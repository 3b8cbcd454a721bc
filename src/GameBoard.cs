/*
 * Keeps a 9x9 grid of tiles, makes puzzles for it, lets the player edit it, and draws it with
 * OpenGL. The constructor sizes the cells from the given rectangle and builds a puzzle. To build
 * one, CreatePuzzle fills the grid by randomized backtracking (Fill, which checks each digit with
 * Clash and Same), then clears 45 cells. Each frame, Update hands control to the EndGameHandler
 * while it runs. Otherwise it selects the clicked cell, writes digit keys into a cell that is not
 * given, and starts the end game once Solved holds. Draw puts the background, highlight and lines
 * into one Quads batch through the 1x1 white Texture, then prints the digits or lets the end game
 * draw. The constructor makes GL calls, so a GL context must be current.
 */
using System;
using System.Drawing;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using QuickFont;
using My = MELNEDOR.MyConvenience;

namespace Sudoku
{
    /// <summary>
    /// The 9x9 board: makes puzzles, takes the player's clicks and digits, starts the end game
    /// when the board is solved, and draws the cells, lines and digits.
    /// </summary>
    class GameBoard
    {
        /// <summary>
        /// Fill, Clash and the digit keys assume 9 digits and 3x3 boxes, so these must stay 9.
        /// </summary>
        public static int WIDTH = 9, HEIGHT = 9;

        /// <summary>The gap between cells, in pixels; the lines are drawn in its middle.</summary>
        public static int spacing = 6;
        /// <summary>
        /// The first is for lines inside a box, the second for the lines after every third cell.
        /// </summary>
        public static float lineThickness1 = 2f, lineThickness2 = 4f;

        /// <summary>
        /// While filled is false the cell counts as empty, though number keeps its last digit;
        /// given marks a puzzle digit that the player may not change.
        /// </summary>
        public class Tile
        {
            public bool filled, given;
            public int number;
        }

        public Rectangle gameRec;
        public int tileSize;
        public QFont font;
        public Texture dot;
        public EndGameHandler endGame;
        public Tile[,] grid = new Tile[WIDTH, HEIGHT];
        /// <summary>
        /// Null when no cell is picked; a click sets it and CreatePuzzle clears it.
        /// </summary>
        public Point? selected;

        static Random random = new Random();

        public GameBoard(Rectangle gameRec)
        {
            // With a 420-pixel width, tileSize is (420 - 6) / 9 - 6 = 40; integer division drops
            // any remainder, which leaves spare pixels at the right and bottom.
            this.gameRec = gameRec;
            // Game made the width (tileSize + spacing) * WIDTH + spacing.
            tileSize = (gameRec.Width - spacing) / WIDTH - spacing;
            font = new QFont("Content/Fonts/Default.ttf", 40);
            dot = new Texture();
            endGame = new EndGameHandler(this);

            for (int tx = 0; tx < WIDTH; tx++)
                for (int ty = 0; ty < HEIGHT; ty++)
                    grid[tx, ty] = new Tile();
            CreatePuzzle(false);
        }

        public Rectangle GetRec(int tx, int ty)
        {
            // With spacing 6 and tileSize 40, column 2 starts at gameRec.X + 6 + 2 * 46 = X + 98.
            return new Rectangle(gameRec.X + spacing + tx * (tileSize + spacing), gameRec.Y + spacing + ty * (tileSize + spacing), tileSize, tileSize);
        }

        /// <summary>
        /// Fills the board with a random solution, then, unless full is set, clears 45 cells. The
        /// digits left are the givens.
        /// </summary>
        public void CreatePuzzle(bool full)
        {
            // Clash only sees filled cells, so old digits must be cleared first or they would
            // block Fill.
            foreach (Tile tile in grid)
                tile.filled = false;
            // An empty grid always has a solution, and the backtracking search finds one, so the
            // result is not checked.
            Fill(0);
            // Only a cell that is still filled counts, so exactly 45 different cells are cleared
            // and 36 givens remain; with full set, nothing is cleared.
            for (int cleared = 0; !full && cleared < 45;)
            {
                Tile tile = grid[random.Next(WIDTH), random.Next(HEIGHT)];
                if (tile.filled)
                {
                    tile.filled = false;
                    cleared++;
                }
            }
            // With full set, all 81 cells become givens. Solved accepts any valid grid, not only
            // the one generated here.
            foreach (Tile tile in grid)
                tile.given = tile.filled;
            selected = null;
        }

        /// <summary>Fills cell i and those after it, row by row, trying digits in random order.</summary>
        bool Fill(int i)
        {
            // Cells are numbered row by row: x = i % 9 and y = i / 9, so i = 10 is cell (1, 1); i
            // = 81 means every cell holds a digit.
            if (i == WIDTH * HEIGHT)
                return true;
            Tile tile = grid[i % WIDTH, i / WIDTH];
            // Sorting by random keys shuffles 1 to 9, so each puzzle can differ.
            foreach (int n in Enumerable.Range(1, 9).OrderBy(n => random.Next()))
            {
                tile.number = n;
                tile.filled = true;
                // Cells after i are never filled at this point, so Clash only compares against
                // cells already placed; recursion only happens when the digit fits.
                if (!Clash(i % WIDTH, i / WIDTH) && Fill(i + 1))
                    return true;
            }
            // A failing call empties its own cell, so the caller's next Clash check does not see a
            // stale digit.
            tile.filled = false;
            return false;
        }

        /// <summary>True when another cell in the row, column or 3x3 box holds the same digit.</summary>
        bool Clash(int tx, int ty)
        {
            for (int j = 0; j < 9; j++)
            {
                // Checks the row, then the column, then the box. For cell (4, 7) the box starts at
                // (3, 6), and j = 5 gives (5, 7).
                if (Same(tx, ty, j, ty) || Same(tx, ty, tx, j) || Same(tx, ty, tx / 3 * 3 + j % 3, ty / 3 * 3 + j / 3))
                    return true;
            }
            return false;
        }

        bool Same(int tx, int ty, int ox, int oy)
        {
            // The cell itself and empty cells never count as a match.
            return (ox != tx || oy != ty) && grid[ox, oy].filled && grid[ox, oy].number == grid[tx, ty].number;
        }

        /// <summary>
        /// True only when all 81 cells are filled and none of them clashes; it runs every frame
        /// while the end game is not running.
        /// </summary>
        bool Solved()
        {
            for (int tx = 0; tx < WIDTH; tx++)
                for (int ty = 0; ty < HEIGHT; ty++)
                    if (!grid[tx, ty].filled || Clash(tx, ty))
                        return false;
            return true;
        }

        public void Update(double time)
        {
            // While the end game runs, input and the solved check are skipped.
            if (endGame.running)
            {
                endGame.Update(time);
                return;
            }

            // Cells are separated by gaps, so a click matches at most one cell; a click in a gap
            // or outside the cells keeps the old selection.
            if (My.MouseClick())
            {
                for (int tx = 0; tx < WIDTH; tx++)
                    for (int ty = 0; ty < HEIGHT; ty++)
                        if (GetRec(tx, ty).Contains(Program.window.Mouse.X, Program.window.Mouse.Y))
                            selected = new Point(tx, ty);
            }

            // A given cell can be selected, but it cannot be edited.
            if (selected != null && !grid[selected.Value.X, selected.Value.Y].given)
            {
                Tile tile = grid[selected.Value.X, selected.Value.Y];
                for (int n = 1; n <= 9; n++)
                {
                    // Relies on Number1 to Number9 following Number0 in the Key enum; if several
                    // digits go down in one frame, the highest one wins.
                    if (My.KeyPress(Key.Number0 + n))
                    {
                        tile.number = n;
                        tile.filled = true;
                    }
                }
                // Only filled is cleared; the old number stays but is ignored.
                if (My.KeyPress(Key.Delete) || My.KeyPress(Key.BackSpace))
                    tile.filled = false;
            }

            // A board made with CreatePuzzle(true) is already solved, so its first Update starts
            // the end game.
            if (Solved())
                endGame.Create();
        }

        public void Draw()
        {
            // Every quad samples the white pixel, so only the colour from DrawQuad shows.
            GL.BindTexture(TextureTarget.Texture2D, dot.Id);
            GL.Begin(PrimitiveType.Quads);
            // Later quads paint over earlier ones, so the order is background, then highlight,
            // then lines.
            DrawQuad(gameRec, Color.White);
            if (selected != null)
                DrawQuad(GetRec(selected.Value.X, selected.Value.Y), Color.LightSkyBlue);
            // Each line runs the board's length in the middle of the gap after every cell but the
            // last, where EndGameHandler builds its line bodies.
            for (int i = 0; i < WIDTH - 1 && !endGame.running; i++)
            {
                // i = 2 and i = 5 give the thick lines that divide the boxes.
                float thickness = (i + 1) % 3 == 0 ? lineThickness2 : lineThickness1;
                // GetRec(i, i) gives both column i's right edge and row i's bottom edge. With X =
                // 0 and i = 0, Right is 46, so a thin line is centred at 49 and covers 48 to 50.
                Rectangle rec = GetRec(i, i);
                DrawQuad(new RectangleF(rec.Right + spacing / 2f - thickness / 2f, gameRec.Top + spacing / 2f, thickness, gameRec.Height - spacing), Color.Black);
                DrawQuad(new RectangleF(gameRec.Left + spacing / 2f, rec.Bottom + spacing / 2f - thickness / 2f, gameRec.Width - spacing, thickness), Color.Black);
            }
            GL.End();

            if (endGame.running)
            {
                endGame.Draw();
                return;
            }

            QFont.Begin();
            for (int tx = 0; tx < WIDTH; tx++)
            {
                for (int ty = 0; ty < HEIGHT; ty++)
                {
                    if (!grid[tx, ty].filled)
                        continue;
                    // Each digit pushes its own options and pops them after printing, so the
                    // font's option stack ends each frame at the depth it started.
                    QFontRenderOptions options = new QFontRenderOptions();
                    options.Colour = grid[tx, ty].given ? Color.Black : Color.RoyalBlue;
                    font.PushOptions(options);
                    string text = grid[tx, ty].number.ToString();
                    SizeF size = font.Measure(text);
                    Rectangle rec = GetRec(tx, ty);
                    // Centres the measured text box in the cell: with a 40-pixel cell and
                    // 22-pixel-wide text, it is offset 9 pixels.
                    font.Print(text, new Vector2(rec.X + (rec.Width - size.Width) / 2f, rec.Y + (rec.Height - size.Height) / 2f));
                    font.PopOptions();
                }
            }
            QFont.End();
        }

        /// <summary>
        /// Emits only a colour and four corners, clockwise on screen, so it must be called between
        /// GL.Begin(Quads) and GL.End.
        /// </summary>
        static void DrawQuad(RectangleF rec, Color color)
        {
            GL.Color4(color);
            GL.Vertex2(rec.Left, rec.Top);
            GL.Vertex2(rec.Right, rec.Top);
            GL.Vertex2(rec.Right, rec.Bottom);
            GL.Vertex2(rec.Left, rec.Bottom);
        }
    }

    /// <summary>A 1x1 white GL texture, tinted by the vertex colour to draw plain quads.</summary>
    class Texture
    {
        /// <summary>
        /// The field initializer calls GL before the constructor runs, so a GL context must already
        /// be current.
        /// </summary>
        public readonly int Id = GL.GenTexture();

        public Texture()
        {
            GL.BindTexture(TextureTarget.Texture2D, Id);
            GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, 1, 1, 0, PixelFormat.Rgba, PixelType.UnsignedByte, new byte[] { 255, 255, 255, 255 });
            // The default minifying filter uses mipmaps, which this texture lacks; without this
            // line the texture would be incomplete.
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
        }
    }
}
