// Plain stand-in for the Box2DX physics engine, which no package registry serves: only the types
// and members that EndGameHandler calls. Bodies keep their box fixtures; a body with mass moves
// under gravity, its velocity and impulses, and a body without mass stays put. There are no
// contacts: bodies pass through each other and through the static frame.
using System.Collections.Generic;
using Box2DX.Collision;
using Box2DX.Common;

namespace Box2DX.Common
{
    public struct Vec2
    {
        public float X, Y;
        public static readonly Vec2 Zero = new Vec2(0f, 0f);

        public Vec2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Set(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>A body's position and its angle in radians.</summary>
    public struct XForm
    {
        public Vec2 Position;
        public float Angle;

        public float GetAngle()
        {
            return Angle;
        }
    }

    public static class Math
    {
        /// <summary>Turns a point in body coordinates into world coordinates.</summary>
        public static Vec2 Mul(XForm xf, Vec2 v)
        {
            float cos = (float)System.Math.Cos(xf.Angle), sin = (float)System.Math.Sin(xf.Angle);
            return new Vec2(xf.Position.X + cos * v.X - sin * v.Y, xf.Position.Y + sin * v.X + cos * v.Y);
        }
    }
}

namespace Box2DX.Collision
{
    public struct AABB
    {
        public Vec2 LowerBound, UpperBound;
    }

    public enum ShapeType
    {
        PolygonShape
    }

    public abstract class Shape
    {
    }

    public class PolygonShape : Shape
    {
        readonly Vec2[] vertices;

        public PolygonShape(Vec2[] vertices)
        {
            this.vertices = (Vec2[])vertices.Clone();
        }

        public int VertexCount { get { return vertices.Length; } }

        public Vec2 GetVertex(int i)
        {
            return vertices[i];
        }

        public float Area()
        {
            float area = 0f;
            for (int i = 0; i < vertices.Length; i++)
            {
                Vec2 a = vertices[i], b = vertices[(i + 1) % vertices.Length];
                area += a.X * b.Y - b.X * a.Y;
            }
            return System.Math.Abs(area) / 2f;
        }
    }

    public class PolygonDef
    {
        public float Density, Restitution, Friction;
        public Vec2[] Vertices = new Vec2[0];

        /// <summary>A box of half-widths hx and hy, turned by angle and centred on center.</summary>
        public void SetAsBox(float hx, float hy, Vec2 center, float angle)
        {
            XForm xf = new XForm { Position = center, Angle = angle };
            Vertices = new[] { Math.Mul(xf, new Vec2(-hx, -hy)), Math.Mul(xf, new Vec2(hx, -hy)),
                Math.Mul(xf, new Vec2(hx, hy)), Math.Mul(xf, new Vec2(-hx, hy)) };
        }
    }
}

namespace Box2DX.Dynamics
{
    public class BodyDef
    {
        public Vec2 Position;
        public float LinearDamping;
    }

    public class Fixture
    {
        public Shape Shape;
        public ShapeType ShapeType = ShapeType.PolygonShape;
        public float Density;
        public Fixture Next;
    }

    public class Body
    {
        XForm xf;
        Vec2 velocity;
        float angularVelocity, mass;
        object userData;
        Fixture fixtures;

        /// <summary>
        /// Only the position is kept, so LinearDamping is dropped and velocities never slow, unlike
        /// Box2DX, which damps them each step.
        /// </summary>
        public Body(BodyDef def)
        {
            xf.Position = def.Position;
        }

        public Fixture CreateFixture(PolygonDef def)
        {
            fixtures = new Fixture { Shape = new PolygonShape(def.Vertices), Density = def.Density, Next = fixtures };
            return fixtures;
        }

        public void SetMassFromShapes()
        {
            mass = 0f;
            for (Fixture f = fixtures; f != null; f = f.Next)
                mass += f.Density * ((PolygonShape)f.Shape).Area();
        }

        /// <summary>Changes the velocity of a body with mass; the point gives no turn here.</summary>
        public void ApplyImpulse(Vec2 impulse, Vec2 point)
        {
            if (mass > 0f)
                velocity = new Vec2(velocity.X + impulse.X / mass, velocity.Y + impulse.Y / mass);
        }

        public void SetAngularVelocity(float omega)
        {
            angularVelocity = omega;
        }

        internal void Step(float dt, Vec2 gravity)
        {
            if (mass <= 0f)
                return;
            velocity = new Vec2(velocity.X + gravity.X * dt, velocity.Y + gravity.Y * dt);
            xf.Position = new Vec2(xf.Position.X + velocity.X * dt, xf.Position.Y + velocity.Y * dt);
            xf.Angle += angularVelocity * dt;
        }

        public Vec2 GetPosition() { return xf.Position; }
        public XForm GetXForm() { return xf; }
        public Fixture GetFixtureList() { return fixtures; }
        public object GetUserData() { return userData; }
        public void SetUserData(object data) { userData = data; }
    }

    public class World
    {
        readonly Vec2 gravity;
        readonly List<Body> bodies = new List<Body>();

        /// <summary>
        /// The world box and doSleep are ignored here, while in Box2DX bodies that leave the world
        /// box are frozen and resting bodies can sleep.
        /// </summary>
        public World(AABB worldAABB, Vec2 gravity, bool doSleep)
        {
            this.gravity = gravity;
        }

        /// <summary>
        /// Does nothing in this stub, while Box2DX turns continuous collision for fast bodies on or
        /// off.
        /// </summary>
        public void SetContinuousPhysics(bool flag)
        {
        }

        public Body CreateBody(BodyDef def)
        {
            Body body = new Body(def);
            bodies.Add(body);
            return body;
        }

        public void DestroyBody(Body body)
        {
            bodies.Remove(body);
        }

        /// <summary>
        /// Moves each body by its own velocity with no contacts, and the iteration counts, which
        /// Box2DX uses to solve contacts and joints, are ignored.
        /// </summary>
        public void Step(float dt, int velocityIterations, int positionIterations)
        {
            foreach (Body body in bodies)
                body.Step(dt, gravity);
        }
    }
}
