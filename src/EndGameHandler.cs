/*
 * Runs a closing animation in which the sudoku board falls apart under Box2DX physics. Create
 * builds one static frame around the board, a dynamic bar for every inner grid line and a dynamic
 * box for every filled digit, then pushes them all away from the mouse. While running is true,
 * Update steps the world and Draw renders the bars as black quads and the digits as rotated green
 * text. Reset destroys every body so Create can run again. Positions are kept in physics units and
 * multiplied by SCALE to get pixels.
 */
using System;
using System.Collections.Generic;
using Box2DX.Dynamics;
using Box2DX.Collision;
using Box2DX.Common;
using OpenTK.Graphics.OpenGL;
using My = MELNEDOR.MyConvenience;
using OpenTK;
using System.Drawing;
using QuickFont;
using OpenTK.Graphics;
using Color = System.Drawing.Color;
using Math = Box2DX.Common.Math;

namespace Sudoku
{
    class EndGameHandler
    {
        GameBoard board;

        public World world;
        /// <summary>
        /// Holds every body in creation order. Create puts the static frame at index 0, and Draw
        /// relies on that to leave the frame out of the quad pass.
        /// </summary>
        public List<Body> bodies;

        /// <summary>
        /// Pixels per physics unit: pixel values are divided by it going into Box2DX and multiplied
        /// by it coming out, so a 400 px wide board is 20 units wide.
        /// </summary>
        public static float SCALE = 20f;

        public bool running;

        public EndGameHandler(GameBoard board)
        {
            this.board = board;
            
            AABB bounds;
            bounds.LowerBound = new Vec2(0f, 0f);
            bounds.UpperBound = new Vec2(Program.window.Width, Program.window.Height);

            // Gravity is +5 on y, which points down the screen because Program's projection puts y
            // = 0 at the top.
            world = new World(bounds, new Vec2(0f, 5f), true);
            world.SetContinuousPhysics(false);
            bodies = new List<Body>();

            running = false;
        }

        /// <summary>
        /// Call this only with an empty list, either fresh or after Reset. The frame has to be
        /// added first so it lands at index 0, and the explosion has to come last so it reaches
        /// every body.
        /// </summary>
        public void Create()
        {
            running = true;

            CreateStaticWalls();

            CreateDynamicWalls();
            CreateNumbers();

            CreateExplosion();
        }

        public void Reset()
        {
            // Destroys the frame too, so the world keeps none of this handler's bodies.
            for (int i = 0; i < bodies.Count; i++)
            {
                world.DestroyBody(bodies[i]);
            }

            bodies = new List<Body>();

            running = false;
        }

        void CreateStaticWalls()
        {
            BodyDef wallBody = new BodyDef();
            // One body sits at the centre of gameRec, and the four walls are fixtures offset from
            // it. For example, Left 20 and Width 400 give x = (20 + 200) / 20 = 11 units.
            wallBody.Position.Set((board.gameRec.Left + board.gameRec.Width / 2f) / SCALE, (board.gameRec.Top + board.gameRec.Height / 2f) / SCALE);
            Body wallB = world.CreateBody(wallBody);

            PolygonDef wallP = new PolygonDef();
            wallP.Density = 2f;
            wallP.Restitution = .4f;
            wallP.Friction = 1f;

            // Each wall is 20 px thick and sits just outside the board, 10 px past half its height
            // or width. The side walls reach 20 px beyond half the height, so they close the
            // corners.
            wallP.SetAsBox(board.gameRec.Width/2/SCALE, 10/SCALE, new Vec2(0f,-(board.gameRec.Height/2f + 10f)/SCALE), 0f);
            wallB.CreateFixture(wallP);
            wallP.SetAsBox(board.gameRec.Width / 2 / SCALE, 10 / SCALE, new Vec2(0f, (board.gameRec.Height / 2f + 10f) / SCALE), 0f);
            wallB.CreateFixture(wallP);
            wallP.SetAsBox(10 / SCALE, (board.gameRec.Height/2 + 20) / SCALE, new Vec2((board.gameRec.Width / 2f +10f) / SCALE, 0f), 0f);
            wallB.CreateFixture(wallP);
            wallP.SetAsBox(10 / SCALE, (board.gameRec.Height/2 + 20) / SCALE, new Vec2(-(board.gameRec.Width / 2f + 10f) / SCALE, 0f), 0f);
            wallB.CreateFixture(wallP);

            // SetMassFromShapes is not called here, unlike in CreateDynamicBox, so the frame gets
            // no mass from these fixtures.
            bodies.Add(wallB);
        }
        /// <summary>
        /// Adds one body with a single box fixture covering the pixel rectangle, centred on it and
        /// turned by angle. SetMassFromShapes gives it mass from density 2. The new body is
        /// appended last, which CreateNumberPoly counts on.
        /// </summary>
        void CreateDynamicBox(RectangleF box, float angle = 0f)
        {
            BodyDef body = new BodyDef();
            body.Position.Set((box.Left + box.Width / 2f) / SCALE, (box.Top + box.Height / 2f) / SCALE);
            body.LinearDamping = 0;

            Body b = world.CreateBody(body);

            PolygonDef p = new PolygonDef();
            p.Density = 2f;
            p.Restitution = .4f;
            p.Friction = 1f;
            p.SetAsBox((box.Width / 2) / SCALE, box.Height / 2 / SCALE, new Vec2(0f,0f), angle);

            b.CreateFixture(p);
            b.SetMassFromShapes();
            bodies.Add(b);
        }
        void CreateDynamicWalls()
        {
            // Each cell adds a bar on its right edge unless it is in the last column, and one on
            // its bottom edge unless it is in the last row, so only inner grid lines become
            // bodies.
            for (int tx = 0; tx < GameBoard.WIDTH; tx++)
            {
                for (int ty = 0; ty < GameBoard.HEIGHT; ty++)
                {
                    RectangleF rec = board.GetRec(tx, ty);
                    // Every third line is a block border and gets lineThickness2. For example, tx
                    // = 2 gives (2 + 1) % 3 == 0, the line between columns 2 and 3.
                    float thickness = (tx + 1) % 3 == 0 ? GameBoard.lineThickness2 : GameBoard.lineThickness1;
                    if (!(tx >= GameBoard.WIDTH-1))
                    {
                        // The bar is centred in the spacing gap and is one spacing longer than the
                        // cell, so the bars of neighbouring cells meet.
                        CreateDynamicBox(new RectangleF(rec.Right + GameBoard.spacing / 2f - thickness / 2f, rec.Top - GameBoard.spacing / 2f, thickness, rec.Height + GameBoard.spacing));
                    }
                    thickness = (ty + 1) % 3 == 0 ? GameBoard.lineThickness2 : GameBoard.lineThickness1;
                    if (!(ty >= GameBoard.HEIGHT -1))
                    {
                        CreateDynamicBox(new RectangleF(rec.Left - GameBoard.spacing / 2f, rec.Bottom + GameBoard.spacing / 2f - thickness / 2f, rec.Width + GameBoard.spacing, thickness));
                    }
                }
            }
        }
        /// <summary>
        /// Tags the body that CreateDynamicBox just appended with its digit. That int user data is
        /// what separates digits from bars in DrawBody and DrawNumber.
        /// </summary>
        void CreateNumberPoly(OpenTK.Vector2 position, int number)
        {
            SizeF size = board.font.Measure(number.ToString());

            CreateDynamicBox(new RectangleF(position.X - size.Width / 2f, position.Y - size.Height / 2f, size.Width, size.Height));
            bodies[bodies.Count - 1].SetUserData(number);
        }
        void CreateNumbers()
        {
            for (int tx = 0; tx < GameBoard.WIDTH; tx++)
            {
                for (int ty = 0; ty < GameBoard.HEIGHT; ty++)
                {
                    // The digit's centre uses 0.45 of a cell pitch. With tileSize 40, spacing 4
                    // and gameRec.X 20, column 0 gives 0.45 * 44 + 4 + 20 = 43.8 px.
                    if (board.grid[tx,ty].filled)
                        CreateNumberPoly(new OpenTK.Vector2((tx + .45f) * (board.tileSize + GameBoard.spacing) + GameBoard.spacing + board.gameRec.X
                            , (ty + .45f) * (board.tileSize + GameBoard.spacing) + GameBoard.spacing + board.gameRec.Y), board.grid[tx, ty].number);
                }
            }
        }
        void CreateExplosion()
        {
            Vector2 mousePos = new Vector2(Program.window.Mouse.X, Program.window.Mouse.Y) / SCALE;
            for (int i = 0; i < bodies.Count; i++)
            {
                Vector2 bodyPos = Convert(bodies[i].GetPosition());

                // The impulse points straight away from the mouse with strength 200 / distance, so
                // a body 4 units away gets 50 and one 8 units away gets 25. It is applied at the
                // world origin rather than the body's centre, which adds spin, and the next line
                // clears that spin.
                bodies[i].ApplyImpulse(Convert(Vector2.Normalize(bodyPos - mousePos) * 100f / ((bodyPos - mousePos).Length / 2f)), Vec2.Zero);
                bodies[i].SetAngularVelocity(0f);
            }
        }

        public void Update(double time)
        {
            if (running)
            {
                // Steps a fixed 1/60 s with one velocity iteration and one position iteration,
                // matching Program's 60 updates a second.
                world.Step(1f / 60f, 1, 1);
            }
        }

        public void Draw()
        {
            if (running)
            {
                // All bars go into one Quads batch; the loop starts at 1 to skip the frame.
                GL.BindTexture(TextureTarget.Texture2D, board.dot.Id);
                GL.Begin(PrimitiveType.Quads);
                for (int i = 1; i < bodies.Count; i++)
                {
                    DrawBody(bodies[i]);
                }
                GL.End();

                QFont.Begin();
                for (int i = 0; i < bodies.Count; i++)
                {
                    DrawNumber(bodies[i]);
                }
                QFont.End();
            }
        }

        void DrawBody(Body b)
        {
            for (Fixture f = b.GetFixtureList(); f != null; f = f.Next)
            {
                Shape s = f.Shape;

                if (s == null)
                    continue;

                if (f.ShapeType == ShapeType.PolygonShape)
                {
                    PolygonShape polygon = (PolygonShape)s;
                    // Only four-vertex polygons on untagged bodies are drawn. Each local vertex is
                    // moved to world space by the body's transform, then scaled to pixels.
                    if (!(b.GetUserData() != null && b.GetUserData() is Int32) && polygon.VertexCount == 4)
                    {
                        XForm xform = b.GetXForm();
                        Vector2 p1 = Convert(Math.Mul(xform, polygon.GetVertex(0)));
                        Vector2 p2 = Convert(Math.Mul(xform, polygon.GetVertex(1)));
                        Vector2 p3 = Convert(Math.Mul(xform, polygon.GetVertex(2)));
                        Vector2 p4 = Convert(Math.Mul(xform, polygon.GetVertex(3)));
                        DrawQuad(p1 * SCALE, p2 * SCALE, p3 * SCALE, p4 * SCALE, Color.Black);
                    }
                }
            }
        }
        void DrawNumber(Body b)
        {
            QFontRenderOptions options = new QFontRenderOptions();
            options.Colour = Color.Green;
            // The green option is pushed once per call and popped at the end, which restores the
            // font's earlier options.
            board.font.PushOptions(options);

            for (Fixture f = b.GetFixtureList(); f != null; f = f.Next)
            {
                Shape s = f.Shape;

                if (s == null)
                    continue;

                if (f.ShapeType == ShapeType.PolygonShape)
                {
                    PolygonShape polygon = (PolygonShape)s;
                    if (b.GetUserData() != null && b.GetUserData() is Int32 && polygon.VertexCount == 4)
                    {
                        XForm xform = b.GetXForm();

                        // The matrix translates by minus the body's pixel position, rotates, then
                        // translates back. In OpenTK's row-vector order this turns the text about
                        // the body's centre.
                        Matrix4 modelView = Matrix4.CreateTranslation(new Vector3(-xform.Position.X * SCALE, -xform.Position.Y * SCALE, 0f));
                        modelView *= Matrix4.CreateRotationZ(xform.GetAngle());
                        modelView *= Matrix4.CreateTranslation(new Vector3(xform.Position.X * SCALE, xform.Position.Y * SCALE, 0f));
                        GL.MatrixMode(MatrixMode.Modelview);
                        GL.PushMatrix();
                        GL.MultMatrix(ref modelView);

                        // Shifting by half the measured text size centres the digit on the body.
                        Vector2 pos = Convert(xform.Position) * SCALE;
                        pos.X -= board.font.Measure(b.GetUserData().ToString()).Width / 2f;
                        pos.Y -= board.font.Measure(b.GetUserData().ToString()).Height / 2f;

                        board.font.Print(b.GetUserData().ToString(), pos);

                        GL.PopMatrix();
                    }
                }
            }
            board.font.PopOptions();
        }

        private static Vector2 Convert(Vec2 vec)
        {
            return new Vector2(vec.X, vec.Y);
        }
        private static Vec2 Convert(Vector2 vec)
        {
            return new Vec2(vec.X, vec.Y);
        }
        private static Vector2[] Convert(Vec2[] vecs)
        {
            Vector2[] newvecs = new Vector2[vecs.Length];
            for (int i = 0; i < vecs.Length; i++)
            {
                newvecs[i] = Convert(vecs[i]);
            }
            return newvecs;
        }

        /// <summary>
        /// Sends four vertices matched to the texture's corners. It has to be called between
        /// GL.Begin(PrimitiveType.Quads) and GL.End.
        /// </summary>
        void DrawQuad(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, Color color)
        {
            GL.Color4(color);

            GL.TexCoord2(0, 0);
            GL.Vertex2(p1);
            GL.TexCoord2(1, 0);
            GL.Vertex2(p2);
            GL.TexCoord2(1, 1);
            GL.Vertex2(p3);
            GL.TexCoord2(0, 1);
            GL.Vertex2(p4);
            
        }
    }
}
