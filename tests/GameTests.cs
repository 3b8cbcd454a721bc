/*
 * Drives the game through real OpenTK windows and checks several things: the window and board
 * sizes, that a new puzzle keeps the rules, that only a solved grid starts the end game, how the
 * end-game digits move, and that a reset leaves a fresh puzzle. Some tests read private state
 * through reflection, or reach into the font's option stack and the end game's physics bodies.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using Box2DX.Common;
using OpenTK;
using Xunit;

namespace Sudoku
{
    // Each test opens its own window, so its GL context is current on the test's thread.
    public class GameTests
    {
        static GameBoard NewBoard()
        {
            // Update reads Program.window's mouse, so the window must be set before the board is
            // used. With a 420-pixel rectangle, tileSize is 40 and the cells fill it exactly.
            Program.window = new GameWindow();
            return new GameBoard(new Rectangle(Game.border, Game.border, 420, 420));
        }

        /// <summary>
        /// Lists the filled cells column by column, so comparing two lists compares both the places
        /// and the digits.
        /// </summary>
        static (int tx, int ty, int n)[] Filled(GameBoard board)
        {
            return (from tx in Enumerable.Range(0, 9) from ty in Enumerable.Range(0, 9)
                    where board.grid[tx, ty].filled select (tx, ty, board.grid[tx, ty].number)).ToArray();
        }

        [Fact]
        public void StartSizesTheWindowFromTheBoard()
        {
            Program.window = new GameWindow();
            Game game = new Game(Program.window);
            Size size = Size.Empty;
            int frames = 0;
            // Records the client size on every update and stops the loop after five frames, so Run
            // returns.
            Program.window.UpdateFrame += (s, e) =>
            {
                size = Program.window.ClientSize;
                if (++frames == 5)
                    Program.window.Exit();
            };
            Program.window.Run(60);

            GameBoard board = (GameBoard)typeof(Game).GetField("board", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            Assert.Equal((board.tileSize + GameBoard.spacing) * 9 + GameBoard.spacing, board.gameRec.Width);
            // The client area must be 40 pixels wider and 140 taller than the board.
            Assert.Equal(new Size(board.gameRec.Width + 40, board.gameRec.Height + 140), size);
        }

        [Fact]
        public void NewPuzzleKeepsTheRulesAndDiffers()
        {
            GameBoard board = NewBoard();
            var first = Filled(board);

            // CreatePuzzle leaves 36 givens, which falls within this range.
            Assert.InRange(first.Length, 17, 80);
            Assert.All(first, a => Assert.True(board.grid[a.tx, a.ty].given));
            // No two different filled cells with the same digit may share a row, a column or a 3x3
            // box.
            Assert.DoesNotContain(first, a => first.Any(b => b != a && b.n == a.n &&
                (b.tx == a.tx || b.ty == a.ty || (b.tx / 3 == a.tx / 3 && b.ty / 3 == a.ty / 3))));
            // 45 cells are empty, so Solved is false.
            board.Update(0);
            Assert.False(board.endGame.running);

            board.CreatePuzzle(false);
            // Two random puzzles could match in principle, but that is very unlikely.
            Assert.NotEqual(first, Filled(board));
        }

        [Fact]
        public void OnlyASolvedBoardStartsTheEndGame()
        {
            GameBoard board = NewBoard();
            board.CreatePuzzle(true);
            int number = board.grid[0, 0].number;
            // Copying the neighbour's digit makes row 0 clash, so Solved fails; putting the digit
            // back makes the grid valid again.
            board.grid[0, 0].number = board.grid[1, 0].number;
            board.Update(0);
            Assert.False(board.endGame.running);

            board.grid[0, 0].number = number;
            board.Update(0);
            Assert.True(board.endGame.running);
            Assert.Equal(1 + 144 + 81, board.endGame.bodies.Count);
            // Each of the 81 digits gets a body tagged with an int.
            Assert.Equal(81, board.endGame.bodies.Count(b => b.GetUserData() is int));
        }

        [Fact]
        public void DigitsBurstAwayFromThePointerAndFall()
        {
            GameBoard board = NewBoard();
            board.CreatePuzzle(true);
            int depth = board.font.options.Count;
            // Drawing before and after the end game starts covers both the digit-printing path and
            // endGame.Draw.
            board.Draw();
            board.Update(0);
            board.Draw();
            // Each frame pops every font option that it pushes.
            Assert.Equal(depth, board.font.options.Count);
            var digits = board.endGame.bodies.Where(b => b.GetUserData() is int).ToList();
            // Divides by SCALE so the pointer is in the same units as the body positions.
            Vector2 mouse = new Vector2(Program.window.Mouse.X, Program.window.Mouse.Y) / EndGameHandler.SCALE;
            Vec2[] start = digits.Select(b => b.GetPosition()).ToArray();
            for (int i = 0; i < 10; i++)
                board.Update(1 / 60.0);
            Vec2[] middle = digits.Select(b => b.GetPosition()).ToArray();
            for (int i = 0; i < 10; i++)
                board.Update(1 / 60.0);

            for (int i = 0; i < digits.Count; i++)
            {
                Vec2 end = digits[i].GetPosition();
                Assert.True((new Vector2(middle[i].X, middle[i].Y) - mouse).Length > (new Vector2(start[i].X, start[i].Y) - mouse).Length);
                // Equal steps in time: a downward pull makes the second step lower than the first.
                Assert.True(end.Y - middle[i].Y > middle[i].Y - start[i].Y);
            }
        }

        [Fact]
        public void RAfterTheEndGameLeavesANewPuzzle()
        {
            GameBoard board = NewBoard();
            board.CreatePuzzle(true);
            // A cell is selected before the end game starts, so the test can check that
            // CreatePuzzle clears it.
            board.selected = new Point(4, 4);
            board.Update(0);

            board.endGame.Reset();
            board.CreatePuzzle(false);
            Assert.False(board.endGame.running);
            Assert.Empty(board.endGame.bodies);
            Assert.Null(board.selected);
            Assert.InRange(Filled(board).Length, 17, 80);
        }
    }
}
