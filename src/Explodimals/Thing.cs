/*
 * A circular animal ball whose motion comes from a Farseer circle body, and which can also be
 * pushed by hand-written circle collision code. It can be built from a size and position, from a
 * Bomb, or from a comma-separated record that ToString writes back. Each frame ClassUpdate
 * advances vibration and on-screen state (which can put far-off bodies to sleep), the slow
 * gravity-free fall, and face and sound effects. For AI things it also turns the body toward the
 * first entry of o[2] and raises firing once a cooldown has filled. Body_OnCollision, hooked up in
 * InitialiseBody, plays hit and animal sounds, adds vibration and records the surface hit.
 * ClassDraw stacks the face layers, with an optional motion-blur trail built from past positions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Common;
using System.Globalization;
namespace Explodimals
{
    class Thing : GameObject
    {
        /// <summary>
        /// Half of size; every constructor sets it, and all the overlap and contact tests use it.
        /// </summary>
        public float radius;
        GraphicsDevice gd;
        public Vector2 lastPos = new Vector2();
        public Vector2 lastSpeed;
        public Character face;
        public bool hit;
        public int animal;

        public bool AI;
        /// <summary>
        /// Number of AI-active updates between shots; readyToFire counts up to it.
        /// </summary>
        int cooldown = 90;
        /// <summary>
        /// Starts at a random value from 0 to cooldown/4 - 1 (0 to 21 for 90), so AI things do not
        /// all fire in step.
        /// </summary>
        int readyToFire;
        /// <summary>
        /// Largest rotation step, in radians per update, the AI turns by when it can see the
        /// target; when it can't, it turns half as far.
        /// </summary>
        float rotationSpeed;
        /// <summary>
        /// Set to 1 when the AI fires; while nonzero, each non-blur draw increments it and tints
        /// that draw red.
        /// </summary>
        public int firing = 0;

        /// <summary>
        /// Range within which the AI aims; the size-based constructors replace the default with
        /// size * 4.
        /// </summary>
        float distanceActive = 400;
        /// <summary>
        /// Reset to a zero-length line each update and replaced by the straight or arced aim path
        /// while the AI is aiming.
        /// </summary>
        Line targetLine = new StraightLine(Vector2.Zero, Vector2.Zero );

        /// <summary>
        /// History for the blur trail, numPositions long, with index 0 the most recent; ClassDraw
        /// shifts it back one slot per blurred draw.
        /// </summary>
        Vector2[] lastPoses;
        float[] lastRots;
        public bool blur;
        public Vector2 posChange;
        public Vector2 spChange;

        /// <summary>
        /// While set, the body ignores gravity and is forced to fall at a fixed speed until a
        /// collision or a screen position ends the mode. InitialiseBody reads it, so it must be set
        /// before the body is created.
        /// </summary>
        public bool sloooow = false;
        /// <summary>
        /// True while IsOnScreen has put the body to sleep far off screen; oldSpeed then holds the
        /// velocity to give back on waking.
        /// </summary>
        public bool atRest = false;

        public Vibrate vibrate;

        public Vector2 oldSpeed;

        public int wasSupported;

        public int launchedBomb;

        public bool isCake;
        public bool isPlayer;

        public Vector2 MAINTAINSPEEDYOUCUNT;

        /// <summary>
        /// Length of the trail arrays; the field initialiser runs before the constructor bodies
        /// that size the arrays from it.
        /// </summary>
        int numPositions = 7;

        /// <summary>
        /// Index into ObjectHandler.materials of the material every constructor starts from.
        /// </summary>
        int standardMat = 5;

        /// <summary>
        /// Builds a thing of diameter s at p, with a trail history filled with p and a maximum
        /// speed equal to size.
        /// </summary>
        public Thing(float s, Vector2 p, GraphicsDevice g)
        {
            Initialise(ObjectHandler.materials[standardMat]);
            size = s;
            width = s;
            gd = g;
            radius = s/2;
            moving = true;
            pos = p;
            maxSpeed = size;
            maxJumpSpeed = 4.5f;
            jumpSpeed = maxJumpSpeed;
            lastPoses = new Vector2[numPositions];
            lastRots = new float[numPositions];
            for (int i = 0; i < numPositions; i++)
            {
                lastPoses[i] = pos;
                lastRots[i] = 0;
            }

            distanceActive = size * 4;
            readyToFire = Game1.rnd.Next(cooldown / 4);
            // Gives a turn step of 0.04 to 0.118 radians; the string constructor divides by 1000
            // instead, which halves the range.
            rotationSpeed = Game1.rnd.Next(20, 60) / 500f;
            lastPos = pos;
            // Mass grows linearly with size; for example size 40 gives 4 times the material's
            // mass.
            mass = material.mass * (size * 0.1f);
        }

        /// <summary>
        /// Takes size, position and velocity from a bomb; jump speed scales as size / 4 instead of
        /// the fixed 4.5 used by the other constructors.
        /// </summary>
        public Thing(Bomb b)
        {
            Initialise(ObjectHandler.materials[standardMat]);
            size = b.size;
            width = size;
            radius = size / 2;
            moving = true;
            pos = b.pos;
            speed = b.speed;
            maxJumpSpeed = size / 4;
            jumpSpeed = maxJumpSpeed;
            lastPos = pos;
            mass = material.mass * (size * 0.1f);
        }

        /// <summary>
        /// Parses "animal,x,y,size[,ai]" with the invariant culture. For example "2,100,50,40,1"
        /// gives animal 2, position (100,50), size 40, radius 20 and AI on. A record with fewer
        /// than four fields throws on the index, and a fifth field other than "1" leaves AI off.
        /// </summary>
        public Thing(string s, GraphicsDevice g)
        {
            string[] splitstring;

            splitstring = s.Split(',');
            animal = int.Parse(splitstring[0]);

            Initialise(ObjectHandler.materials[standardMat]);

            size = float.Parse(splitstring[3], CultureInfo.InvariantCulture);
            width = size;
            if (splitstring.Length > 4)
            {
                AI = splitstring[4] == "1";
            }
            radius = size / 2;
            moving = true;
            pos = new Vector2(float.Parse(splitstring[1], CultureInfo.InvariantCulture), float.Parse(splitstring[2], CultureInfo.InvariantCulture));
            gd = g;
            maxSpeed = size;
            maxJumpSpeed = 4.5f;
            jumpSpeed = maxJumpSpeed;

            lastPoses = new Vector2[numPositions];
            lastRots = new float[numPositions];
            for (int i = 0; i < numPositions; i++)
            {
                lastPoses[i] = pos;
                lastRots[i] = 0;
            }

            distanceActive = size * 4;
            readyToFire = Game1.rnd.Next(cooldown / 4);
            rotationSpeed = Game1.rnd.Next(20, 60) / 1000f;
            lastPos = pos;
            mass = material.mass * (size * 0.1f);
        }

        /// <summary>
        /// Makes a new thing with the first constructor, then copies only face, texture, AI flag
        /// and animal. Speed, isPlayer and the body are not carried over, and rotationSpeed and
        /// readyToFire are rolled again.
        /// </summary>
        public Thing Copy()
        {
            Thing t = new Thing (size, pos, gd);
            t.face = face; t.tex = tex; t.AI = AI; t.animal = animal;
            return t;
        }

        /// <summary>
        /// Decides whether the thing is held still. o[0] holds the level polygons and o[2] the
        /// things. The result is false at once if the centre is inside a polygon or the thing
        /// overlaps another thing. A supported count of 2 means resting: one polygon it sits on,
        /// one thing under it, or two side contacts. The count is also stored in the supported
        /// field.
        /// </summary>
        public bool CheckResting(GameObject[][] o)
        {
            int supported = 0;
            for(int i = 0; i < o[0].Length; i++)
            {
                
                // A centre inside solid ground means it is stuck, not resting.
                if (((Polygon)o[0][i]).Contains(pos)) return false;

                
                if (supported < 2)
                {
                    if (Physics.SittingOn(this, (Polygon)o[0][i], false))
                    {
                        supported = 2;
                    }
                }
            }

            for (int i = 0; i < o[2].Length; i++)
            {
                // Skips itself, and any other thing sharing the exact same centre.
                if (o[2][i].pos != pos)
                {
                    Vector2 check = pos - o[2][i].pos;
                    float len = check.LengthSquared();
                    // The tests compare squared distances. For two radius-10 things the squared
                    // sum is 400, so under 360 counts as overlapping and 360 to 440 counts as
                    // touching.
                    if (len < (radius + ((Thing)o[2][i]).radius) * (radius + ((Thing)o[2][i]).radius) * 0.9f) return false;
                    else if (supported < 2 && len < (radius + ((Thing)o[2][i]).radius) * (radius + ((Thing)o[2][i]).radius) * 1.1f)
                    {
                        // check points from the other thing to this one, so this holds when the
                        // other thing is within 45 degrees of straight below (larger Y).
                        if (check.Y < -Math.Abs(check.X))
                        {
                            supported = 2;
                        }
                        else if (check.Y <= 0)
                        {
                            // A contact level with or below centre only half-supports; two of them
                            // count as full support.
                            supported++;
                        }
                    }
                }
            }

            this.supported = supported;

            if (supported == 2) return true;


            return false;
        }


        /// <summary>
        /// Returns 2 when the thing is at least one size inside every screen edge, 1 when within
        /// that margin, 0 when outside the screen, and -1 when it has gone far off and been put to
        /// sleep.
        /// </summary>
        public override int IsOnScreen()
        {
            int o = 0;
            Vector2 screen = pos - ObjectHandler.scroll;
            if (screen.X < -size || screen.Y < -size || screen.X > Game1.scrW + size || screen.Y > Game1.scrH + size)
            {
                // The far-off test only looks left (half a screen width beyond), right and below
                // (half a screen beyond), and only for pos.Y > 0. The body sleeps only when its
                // squared simulation speed is under 1.
                if (pos.Y > 0) if (screen.X + size / 2 < -(Game1.scrW / 2) || screen.X - size / 2 > Game1.scrW * 1.5f || screen.Y - size / 2 > Game1.scrH * 1.5f)
                    {
                    
                    if (body.LinearVelocity.LengthSquared() < 1)
                        {
                            // Saves the velocity only on the first sleeping call, so later calls
                            // do not overwrite it with the sleeping body's speed.
                            if (!atRest)
                            {
                                oldSpeed = body.LinearVelocity;
                            }
                            body.Awake = false;
                            atRest = true;
                            o = -1;
                        }
                    }
                // Wakes the body and gives back the saved velocity once it is no longer far off.
                // This restore only runs in the off-screen branch.
                if (o != -1 && atRest)
                {
                    atRest = false;
                    
                    body.LinearVelocity = oldSpeed;
                    body.Awake = true;
                    oldSpeed = Vector2.Zero;

                }
            }
            else if (screen.X < size || screen.Y < size || screen.X > Game1.scrW - size || screen.Y > Game1.scrH - size)
            {
                o = 1;
            }
            else
            {
                o = 2;
            }
            return o;
        }

        /// <summary>
        /// Makes a dynamic circle of diameter size, in simulation units, at density 1. Bounce is
        /// half the material's elasticity; friction is 0.75 for the player and 0.2 for everything
        /// else.
        /// </summary>
        public override void InitialiseBody(FarseerPhysics.Dynamics.World world)
        {
            Vector2 simPos = ConvertUnits.ToSimUnits(pos);
            body = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(size / 2), 1, simPos);
            body.BodyType = BodyType.Dynamic;
            body.Restitution = material.elasticity/2;
            if (isPlayer)
            {
                body.Friction = 0.25f * 3;
            }
            else
            {
                body.Friction = 0.2f;
            }
            // Hooks the handler below. Every contact this body starts goes through it, and a false
            // return stops Farseer resolving that contact.
            body.OnCollision += new OnCollisionEventHandler(Body_OnCollision);
            if (sloooow)
            {
                body.IgnoreGravity = true;
            }
        }
        /// <summary>
        /// Body collision handler; the code treats fixtureA as this thing's own fixture.
        /// Slow-falling bodies pass through ground and same-mass circles. Hitting a circle of
        /// different mass switches gravity back on for both bodies.
        /// </summary>
        bool Body_OnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (sloooow && fixtureA.Body.Position.Y > 0)
            {
                if (fixtureB.Shape.ShapeType != ShapeType.Circle)
                {
                    // Resets the fall to straight down at 40 display units and rejects the
                    // contact, so the body keeps sinking through.
                    fixtureA.Body.LinearVelocity = new Vector2(0, ConvertUnits.ToSimUnits(40));
                    return false;
                }
                else if (fixtureA.Body.Mass == fixtureB.Body.Mass)
                {
                    fixtureA.Body.LinearVelocity = new Vector2(0, ConvertUnits.ToSimUnits(40));
                    return false;
                }
                fixtureA.Body.IgnoreGravity = false;
                fixtureB.Body.IgnoreGravity = false;
            }
            else if (fixtureB.Body.IgnoreGravity && fixtureB.Body.Position.Y > 0)
            {
                if (fixtureA.Body.Mass == fixtureB.Body.Mass)
                {
                    fixtureB.Body.LinearVelocity = new Vector2(0, ConvertUnits.ToSimUnits(40));
                    return false;
                }
                else
                {
                    fixtureA.Body.IgnoreGravity = false;
                    fixtureB.Body.IgnoreGravity = false;
                }
            }

            // Stereo pan from -1 at the left edge of the screen to +1 at the right; for example
            // 600 pixels into an 800-wide screen gives 0.5.
            float hitPan = 2 * (pos.X - ObjectHandler.scroll.X) / Game1.scrW - 1;

            hasCollided = true;

            int surface = 0;
            // surface records which fixture is a polygon: -1 for A, 1 for B. It stays 0 for a hit
            // between two circles, which gets its own sound.
            if (fixtureA.Shape.ShapeType == ShapeType.Polygon)
            {
                surfaceFriction = fixtureA.Body.Friction;
                surface = -1;
                
            }
            else if (fixtureB.Shape.ShapeType == ShapeType.Polygon)
            {
                surfaceFriction = fixtureB.Body.Friction;
                surface = 1;
            }else
            {
                // Volume from the squared relative speed; a relative speed of 10 gives 0.2. Only a
                // non-player with an animal index and volume over 0.1 cries out.
                float mag = (fixtureA.Body.LinearVelocity - fixtureB.Body.LinearVelocity).LengthSquared() * 0.002f;
                
                Game1.audio.PlayHitSound(5, hitPan, mag);
                if ((!isPlayer) && animal >= 0 && mag > 0.1)
                {
                    
                    Game1.audio.PlayAnimalSound(animal, hitPan);
                    face.mouthType = 10;
                }
                AddVibration(mag / 2, mag / 2);
            }

            // Gets the point of contact.
            FixedArray2<Vector2> points;
            Vector2 normal;
            // The world normal of the contact is used below for the head-on test and for
            // surfaceAngle.
            contact.GetWorldManifold(out normal, out points);

            if (surface != 0)
            {
                Vector2 direction = fixtureA.Body.LinearVelocity;
                // A zero velocity normalises to NaN, so the dot product is NaN, the head-on test
                // fails, and the rolling branch runs.
                direction.Normalize();

                float dot = Vector2.Dot(normal, direction);
                // A dot product under -0.5 means moving into the normal within 60 degrees of
                // head-on, which counts as an impact rather than rolling.
                if (dot < -0.5f)
                {
                    float mag = 0;

                    if (surface == 1)
                    {
                        // Volume comes from the speed of the fixture that is not the polygon.
                        mag = fixtureA.Body.LinearVelocity.LengthSquared() * 0.002f;
                    }
                    else
                    {
                        mag = fixtureB.Body.LinearVelocity.LengthSquared() * 0.002f;
                    }
                    int matNum = 0;
                    // Finds the material whose friction equals 1 minus the surface friction, using
                    // exact float equality. The last match wins; with no match it falls back to 0.
                    for (int i = 0; i < ObjectHandler.materials.Length; i++)
                    {
                        if (ObjectHandler.materials[i].friction == 1 - surfaceFriction)
                        {
                            matNum = i;
                        }
                    }
                    
                    if(isPlayer)
                    if (mag > size * 0.01f)
                    {
                        Game1.audio.PlayAnimalSound(ObjectHandler.playerNoise, hitPan);
                        face.mouthType = 10;
                    }
                   
                    AddVibration(mag / 2, mag / 2);
                    if (isPlayer)
                    {
                        Game1.audio.keepRolling(0, hitPan);
                    }
                    // The hit sound takes the square root of the volume, which is linear in speed.
                    Game1.audio.PlayHitSound(matNum, hitPan, (float)Math.Sqrt(mag));
                }
                else
                {
                    // A glancing contact only drives the player's rolling sound, at a volume from
                    // its squared speed.
                    float a = fixtureA.Body.LinearVelocity.LengthSquared() * 0.001f;
                    if(isPlayer)
                    Game1.audio.keepRolling(a, hitPan);
                }
            }

            // Adds up the normals of contacts that face upward (negative Y) into surfaceAngle.
            if (normal.Y < 0)
            {
                surfaceAngle += normal;
                
            }
            return true;
        }

        /// <summary>
        /// Forwards rumble to the attached Vibrate; does nothing for things without one.
        /// </summary>
        public void AddVibration(float vLeft, float vRight)
        {
            if (vibrate != null)
            {
                vibrate.AddVib(vLeft, vRight);
            }
        }

        /// <summary>
        /// Per-frame update; it returns the array it is given without changing it. Order matters:
        /// on-screen state is set first because the AI block reads it.
        /// </summary>
        public override GameObject[][] ClassUpdate(GameObject[][] o, float timeMultiple)
        {
            if (vibrate != null)
            {
                vibrate.Update(timeMultiple);
            }

            onScreen = IsOnScreen();
            if (sloooow)
            {
                // A collision switched gravity back on, so slow mode ends and a credit is counted.
                if (!body.IgnoreGravity)
                {
                    sloooow = false;
                    ObjectHandler.numCredits++;
                }
                else
                {
                    // Things heavier than mass 1 drop out of slow mode once past the middle of the
                    // screen and fall normally.
                    if (mass > 1)
                    {
                        if (pos.Y - ObjectHandler.scroll.Y > Game1.scrH / 2)
                        {
                            sloooow = false;
                            body.IgnoreGravity = false;
                        }
                    }
                    // A slow faller that passes the bottom of the screen is marked ignored and its
                    // body is disposed.
                    if (pos.Y - ObjectHandler.scroll.Y > Game1.scrH)
                    {
                        ignore = true;
                        body.Dispose();
                    }
                    else
                    {
                        body.Awake = true;
                        if(body.LinearVelocity.Y < 0.8f)
                        {
                            body.ApplyForce(new Vector2(0, 5));
                        }
                        // Keeps the fall at exactly 40 display units per step and stops any spin;
                        // the force above is overwritten by this velocity.
                        body.LinearVelocity = new Vector2(0, ConvertUnits.ToSimUnits(40));
                        body.AngularVelocity *= 0;
                    }
                    
                    
                }
            }

            if (face != null)
            {
                if (body != null)
                {

                    // Fast means squared speed above size * 0.1. A non-player plays its sound only
                    // when the mouth goes from 0 to 1, so the sound starts once per burst of
                    // speed.
                    if (body.LinearVelocity.LengthSquared() > size * 0.1f)
                    {
                        float pan = ((pos.X - ObjectHandler.scroll.X) / Game1.scrW - 0.5f) * 2;
                        if (!isPlayer)
                        {
                            // A mouth above 1 (10 is set on a hit) is left alone while moving.
                            // When slow, it counts down one per update, so a hit shows for ten
                            // updates.
                            if (face.mouthType == 0 || face.mouthType == 1)
                            {
                                if (face.mouthType == 0)
                                {
                                    Game1.audio.PlayAnimalSound(animal, pan);
                                }
                                face.mouthType = 1;
                            }
                        }
                        if (body.LinearVelocity.LengthSquared() > size / 2)
                        {
                            // Moving faster still (squared speed above size / 2) sets blinking to
                            // 0, which draws the closed-eye texture.
                            face.blinking = 0;
                        }
                    }
                    else
                    {
                        if (face.mouthType > 0)
                        {
                            face.mouthType -= 1;
                        }
                    }
                }
                else
                {
                    if (face.mouthType > 0)
                    {
                        face.mouthType -= 1;
                    }
                }
                face.Update(false); 
            }

            targetLine = new StraightLine(Vector2.Zero, Vector2.Zero);
            // Aims only at things on screen that are not ignored. The target is o[2][0], and o[0]
            // holds the polygons that can block the line.
            if (AI && onScreen > 0 && !ignore)
            {
                Vector2 target = o[2][0].pos;
                Vector2 check = target - pos;
                float dist = check.Length();
                if (check.Length() < distanceActive)
                {
                    Line aim = new StraightLine(pos, target);
                    bool sight = true;
                    // Only polygons whose material is not destructable block the shot line.
                    for (int i = 0; i < o[0].Length; i++)
                    {
                        if (!((Polygon)o[0][i]).material.destructable)
                            if (((Polygon)o[0][i]).intersects(aim))
                            {

                                sight = false;
                                break;
                            }
                    }

                    if (sight)
                    {
                        // Starts at 1 to skip the target itself. Another thing blocks the shot if
                        // it is nearer than the target and the aim line passes within its radius
                        // of its centre.
                        for (int j = 1; j < o[2].Length; j++)
                        {
                            if (!o[2][j].pos.Equals(pos))
                            {
                                Vector2 s = pos - o[2][j].pos;
                                if (s.Length() < check.Length())
                                    if (!o[2][j].ignore)
                                    {

                                        Vector2 d = aim.Distance(o[2][j].pos);
                                        if (d.Length() < o[2][j].size / 2)
                                        {
                                            sight = false;
                                            break;
                                        }
                                    }
                            }
                        }
                    }

                    // Raises the aim point by 0.001 times the horizontal distance squared; 200
                    // pixels across gives 40 pixels up.
                    target.Y -= check.X * check.X * 0.001f;
                    // A blocked, fully on-screen AI tries a lob instead. It starts again from the
                    // raw target position, so the raise above is lost unless the arc case applies.
                    if ((!sight) && onScreen == 2)
                    {
                        
                        target = o[2][0].pos;

                        // The arc is tried only when the target is more horizontal than vertical
                        // and less than half a screen width away. The arc's bend direction follows
                        // which side the target is on.
                        if (Math.Abs(check.X) > Math.Abs(check.Y) && dist < Game1.scrW / 2)
                        {

                            aim = new Arc(pos, target, check.X < 0);
                            target = aim.mid();

                            // Aims at the arc's midpoint, raised more for closer targets. For
                            // example with distanceActive 200 and a horizontal gap of 150, it is
                            // raised 50 * 50 * 0.002 = 5.
                            float targetness = distanceActive - Math.Abs(check.X);
                            target.Y -= targetness * targetness * 0.002f;

                            sight = true;
                            for (int i = 0; i < o[0].Length; i++)
                            {
                                if (!((Polygon)o[0][i]).material.destructable)
                                    if (((Polygon)o[0][i]).intersects(aim))
                                    {

                                        sight = false;
                                        break;
                                    }
                            }

                            if (sight)
                            {
                                for (int j = 1; j < o[2].Length; j++)
                                {
                                    if (!o[2][j].pos.Equals(pos))
                                    {
                                        Vector2 s = pos - o[2][j].pos;
                                        if (s.Length() < check.Length() && !o[2][j].ignore)
                                        {
                                            Vector2 d = aim.Distance(o[2][j].pos);
                                            if (d.Length() < o[2][j].size / 2)
                                            {
                                                sight = false;
                                                break;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // After this subtraction target is an offset from the thing.
                    target -= pos;
                    // Rotation 0 points toward +Y; a target straight to the right (+X) gives
                    // -pi/2.
                    float targetRot = (float)Math.Atan2(-target.X, target.Y);


                    // With no clear shot, it turns toward a random offset of up to 1.6 radians
                    // either side and never fires.
                    if (!sight)
                    {
                        targetRot += aimOut;
                    }
                    // Wraps the target angle to within pi of the current rotation, so the turn
                    // always takes the short way.
                    while (targetRot - body.Rotation > Math.PI)
                    {
                        targetRot -= MathHelper.TwoPi;
                    }
                    while (targetRot - body.Rotation < -Math.PI)
                    {
                        targetRot += MathHelper.TwoPi;
                    }
                    body.AngularVelocity *= 0.9f;
                    // Within one step of the target angle, a clear shot snaps onto it, picks a new
                    // random offset, and fires if the cooldown is full. The cooldown then restarts
                    // from a random early value.
                    if (Math.Abs(body.Rotation - targetRot) < rotationSpeed)
                    {
                        if (sight)
                        {
                            body.Rotation = targetRot;
                            aimOut = (Game1.rnd.Next(32) - 16) / 10f;
                            if (readyToFire >= cooldown)
                            {
                                firing = 1;
                                readyToFire = Game1.rnd.Next(cooldown / 4);
                            }
                        }
                    }
                    else if (body.Rotation > targetRot)
                    {
                        if (sight) body.Rotation -= rotationSpeed;
                        else
                            body.Rotation -= rotationSpeed / 2;
                    }
                    else
                    {
                        if (sight) body.Rotation += rotationSpeed;
                        else
                            body.Rotation += rotationSpeed / 2;
                    }

                    targetLine = aim;
                }
                // The cooldown fills on every AI-active update, even when the target is out of
                // range.
                if (readyToFire < cooldown)
                {
                    readyToFire++;
                }
            }
            else
            {
                // Inactive things keep picking a new offset, so they start aiming with a fresh
                // one.
                aimOut = (Game1.rnd.Next(32) - 16) / 10f;
            }

            // Clears the manual speed and spin once speed is tiny (squared under size * 0.001),
            // unless an angle is being forced. This does not touch the physics body.
            if (speed.LengthSquared() < size * 0.001f && forcedAngle == 0)
            {
                speed = Vector2.Zero;
                rotSp = 0;
            }

            return o;
        }
        float aimOut;
        /// <summary>
        /// Replaces tex with a fully transparent size-by-size texture. A size of zero or less
        /// leaves tex as it was.
        /// </summary>
        private void CreateTex(GraphicsDevice gd, Texture2D t)
        {
            if (size > 0)
            {
                tex = new Texture2D(gd, (int)size, (int)size);
                byte[] b = new byte[tex.Width * tex.Height * 4];
                tex.SetData(b);
            }
        }

        /// <summary>
        /// Tiles t from the top-left corner across a new size-by-size render target, cutting off
        /// partial tiles at the right and bottom. It then switches back to the back buffer and
        /// returns the target.
        /// </summary>
        private Texture2D DrawTex(GraphicsDevice gd, Texture2D t)
        {
            RenderTarget2D target = Game1.CreateDXTRenderTarget(gd, (int)size, (int)size);
            gd.SetRenderTarget(target);
            SpriteBatch s = new SpriteBatch(gd);
            s.Begin();
            for (int i = 0; i < target.Width; i += t.Width)
            {
                for (int j = 0; j < target.Height; j += t.Height)
                {
                    s.Draw(t, new Vector2(i, j), Color.White);
                }
            }
            s.End();
            gd.SetRenderTarget(null);
            return target;
        }

        /// <summary>
        /// Clears to transparent every RGBA pixel outside the circle inscribed in a size-wide
        /// row-major image. Each pixel is measured from its top-left corner; with size 10, pixel
        /// (0,0) lies about 7.07 from the centre (5,5), which is over 5, so it is cleared.
        /// </summary>
        private void GetMask(byte[] b)
        {
            for (int i = 0; i < b.Length - 3; i += 4)
            {

                int y = (int)((i / 4) / size);
                int x = (int)((i / 4) % size);
                if ((new Vector2(x, y) - new Vector2(size / 2, size / 2)).Length() > size / 2)
                {
                    b[i] = 0;
                    b[i + 1] = 0;
                    b[i + 2] = 0;
                    b[i + 3] = 0;
                }
            }
        }

        /// <summary>
        /// Lays out the record the string constructor reads: animal, x, y, size and the optional AI
        /// flag. Without a face, the animal is written as -1.
        /// </summary>
        public override string ToString()
        {
            string info = "";
            if (face == null)
            {
                info += "-1,";
            }
            else
            {
                info += animal.ToString() + ",";
            }
            info += Level.Vector2ToString(pos) + ",";
            info += size.ToString(CultureInfo.InvariantCulture);
            if(AI)
            {
                info += ",1";
            }
            return info;
        }
        /// <summary>
        /// Hand-written collision against every other Thing in the array; each element is cast to
        /// Thing. Overlapping pairs are pushed apart by half the overlap each along the line
        /// between centres. For example radii 10 and 10 at distance 16 gives an overlap of 4, so
        /// each moves 2.
        /// </summary>
        public GameObject[] ThingCollision(GameObject[] things)
        {

            foreach (GameObject c in things)
            {
                Thing b = (Thing)c;
                if (!b.Equals(this))
                {
                    Vector2 dist = b.pos - pos;
                    if (dist.Length() <= radius + b.radius)
                    {
                        float over = (radius + b.radius) - dist.Length();
                        pos -= dist / (dist.Length() / over) / 2;
                        b.pos += dist / (dist.Length() / over) / 2;
                        dist.Normalize();
                        // Impulse along the unit line between centres, scaled by 1 plus the mean
                        // elasticity. Each side takes a share weighted by the other's mass, so
                        // equal masses split it evenly.
                        Vector2 dir = (1 + (material.elasticity + b.material.elasticity) / 2) * dist * Vector2.Dot(speed - b.speed, dist);
                        speed -= dir * (b.mass / (b.mass + this.mass));
                        b.speed += dir * (this.mass / (b.mass + this.mass));
                        // Small upward speeds (between -1 and 0) left by the bounce are cleared.
                        if (speed.Y < 0 && speed.Y > -1) speed.Y = 0;
                        if (b.speed.Y < 0 && b.speed.Y > -1) b.speed.Y = 0;
                    }
                }
            }
            return things;
        }

        /// <summary>
        /// Hand-written collision against polygons that are straight lines and arcs. Every touching
        /// edge that is not blocked adds a push-out vector, and these are averaged. Edges being
        /// moved into add their normals to impact, which then reflects speed once.
        /// </summary>
        public void PolygonCollision(GameObject[] o)
        {
            Polygon[] poly = new Polygon[o.Length];
            for (int i = 0; i < o.Length; i++)
            {
                poly[i] = (Polygon)o[i];
            }

            Vector2 impact = Vector2.Zero;
            Vector2 normalMove = Vector2.Zero;
            int count = 0;

            foreach (Polygon p in poly)
            {
                
                if (p.InBounds(pos, radius))
                {

                    foreach (StraightLine t in p.lines.OfType<StraightLine>())
                    {
                        // c is the offset from the centre to the line. A NaN result is skipped,
                        // and only lines within one radius push.
                        Vector2 c = t.Distance(pos);

                        if (!float.IsNaN(c.X))
                        {
                            if ((c.Length()) < (radius * 2))
                            {
                                if ((c.Length()) <= radius)
                                {
                                    Vector2 d = c;
                                    d.Normalize();

                                    if (!t.collisionBlocked(pos, pos + c, p.lines))
                                    {
                                        normalMove -= d * (radius - (c.Length()));
                                        count++;
                                        // Only lines being moved into, where speed points against
                                        // the line's normal, add to the bounce.
                                        if (Vector2.Dot(speed, t.normal()) < 0) impact += t.normal();

                                    }
                                }
                            }
                        }
                    }
                    foreach (Arc t in p.lines.OfType<Arc>())
                    {
                        // Only arcs with a larger radius than the thing are tested. c runs from
                        // the arc centre to this centre.
                        if (t.radius > radius)
                        {
                            Vector2 c = pos - t.centre;

                            if (c.Length() < t.radius + radius * 2)
                            {
                                int type = 0;
                                // Type 1: the circle straddles the arc. Type 2: outside an inny
                                // arc. Type 3: inside an arc that is not inny. Types 2 and 3
                                // always add d.
                                if (c.Length() + radius >= t.radius && c.Length() - radius <= t.radius + 1)
                                {
                                    type = 1;
                                }
                                else if (c.Length() > t.radius && t.inny) type = 2;
                                else if (c.Length() < t.radius && !t.inny) type = 3;

                                if(type >0)
                                {
                                    Vector2 direction = c; direction.Normalize();
                                    // The push applies only when the centre lies within the arc's
                                    // span, or one of the arc's end points is inside this circle.
                                    if (t.withinArc(pos) || Inside(t.start) || Inside(t.end))
                                    {
                                        if (t.inny) direction *= -1;
                                        Vector2 d = c; d.Normalize();
                                        if (t.inny) d *= (c.Length() + radius - t.radius);
                                        else d *= (radius - (c.Length() - t.radius));
                                        {
                                            if (!t.collisionBlocked(pos, pos + d, p.lines))
                                            {
                                                if (type == 1)
                                                {
                                                    if (t.inny) normalMove -= d;
                                                    else normalMove += d;
                                                }
                                                else normalMove += d;
                                                count++;
                                                if (Vector2.Dot(speed, direction) < 0) impact += direction;

                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }
                }
            }
            if (count > 0)
            {
                // Averages the pushes so that two edges pushing the same way do not double the
                // move. lastMove keeps a running total.
                normalMove /= count;
                Move(normalMove);
                lastMove += normalMove;
            }
            if (!impact.Equals(Vector2.Zero))
            {
                impact.Normalize();
                // Reflects speed about the averaged normal. For example elasticity 0.5, speed
                // (0,10) and impact (0,-1) give a dot product of -10, and the speed becomes
                // (0,-5).
                speed -= (1 + material.elasticity) * impact * Vector2.Dot(impact, speed);
            }
            // Small upward speeds between -3 and 0 are cleared after a polygon hit.
            if (speed.Y < 0 && speed.Y > -3)
            {
                speed.Y = 0;
            }
        }

        /// <summary>
        /// Strictly inside the radius; a point exactly on the edge is not inside.
        /// </summary>
        public bool Inside(Vector2 v)
        {
            
                return (v - pos).Length() < radius;
        }

        /// <summary>
        /// Draws the face layers scaled so a texture width maps to twice size, rotated about the
        /// texture centre. Stealth mode draws only a black silhouette. The blur path uses the
        /// face's own textures; the normal path looks textures up in FaceDesigner by the face's
        /// indices.
        /// </summary>
        public override void ClassDraw(Render3D r, Texture2D dot)
        {
            width = size;
            alpha = 1;
            if (face != null)
            {
                if (Game1.stealthMode)
                {
                    r.AddTex(face.t, depth, pos, size * 2 / face.t.Width, Color.Black, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                }
                else
                {
                    


                    if (blur && body != null)
                    {
                        // The trail fades with speed, taken as half the body's display-unit
                        // velocity. This overwrites the manual speed field, which is set back to
                        // zero at the end of the branch.
                        speed = ConvertUnits.ToDisplayUnits(body.LinearVelocity) / 2;
                        for (int i = numPositions - 1; i >= 0; i--)
                        {
                            Vector2 poss = lastPoses[i];

                            float rot = lastRots[i];
                            // Older slots are fainter: slot i starts at 1 - (i + 1) / 8, so 7/8
                            // for the newest. That is scaled by speed / (16 * maxSpeed) and capped
                            // at 0.5.
                            float a = (1 - ((1f / (numPositions + 1f)) * (i + 1)));
                            a *= speed.Length() / (16 * maxSpeed);
                            if (a > 0.5) a = 0.5f;
                            r.AddTex(face.t, depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                            if (face.mouthType == 0) r.AddTex(face.mouthTex[0], depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                            else r.AddTex(face.mouthTex[1], depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                            if (face.blinking > 0) r.AddTex(face.eyesOpen, depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                            else r.AddTex(face.eyesClosed, depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                            r.AddTex(face.noseTex, depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));

                            r.AddTex(face.extraTex, depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                            r.AddTex(face.hatTex, depth, poss, size * 2 / face.t.Width, col, a, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));

                            // Walking from the oldest slot down, each slot is copied one place
                            // older after it is drawn. The oldest entry drops off, and slot 0 then
                            // takes the current pose.
                            if (i < numPositions - 1)
                            {
                                lastPoses[i + 1] = lastPoses[i];
                                lastRots[i + 1] = lastRots[i];
                            }
                        }
                        lastPoses[0] = pos;
                        lastRots[0] = rot;
                        alpha = 0;
                        r.AddTex(face.t, depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        if (face.mouthType == 0) r.AddTex(face.mouthTex[0], depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        else r.AddTex(face.mouthTex[1], depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        if (face.blinking > 0) r.AddTex(face.eyesOpen, depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        else r.AddTex(face.eyesClosed, depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        r.AddTex(face.noseTex, depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));

                        r.AddTex(face.extraTex, depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        r.AddTex(face.hatTex, depth, pos, size * 2 / face.t.Width, col, 1, rot, new Vector2(face.t.Width / 2, face.t.Width / 2));
                        speed = Vector2.Zero;
                    }
                    else
                    {
                        Color actCol = col;
                        // A nonzero firing tints this draw red; col is restored at the end. Face
                        // and ears use face.col, so they keep their own colour.
                        if (firing != 0)
                        {
                            firing++;
                            col = Color.Red;
                        }
                        r.AddTex(FaceDesigner.faces[face.face].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, face.col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                        r.AddTex(FaceDesigner.ears[face.ears].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, face.col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                        if (face.mouthType == 0) r.AddTex(FaceDesigner.mouths[face.mouth].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                        else r.AddTex(FaceDesigner.mouths2[face.mouth].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                        if (face.blinking > 0)
                        {
                            // AI things draw their open eyes red.
                            if(AI)
                            r.AddTex(FaceDesigner.eyes[face.eyes].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, Color.Red, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                            else
                                r.AddTex(FaceDesigner.eyes[face.eyes].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));

                        }
                        else r.AddTex(FaceDesigner.eyes2[face.eyes].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                        r.AddTex(FaceDesigner.noses[face.nose].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));

                        r.AddTex(FaceDesigner.extras[face.extra].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));

                        r.AddTex(FaceDesigner.hats[face.hat].tex, depth, pos, size * 2 / FaceDesigner.faces[face.face].tex.Width, col, 1, rot, new Vector2(FaceDesigner.faces[face.face].tex.Width / 2, FaceDesigner.faces[face.face].tex.Width / 2));
                        col = actCol;
                        
                    }
                }
            }
        }
    }
}
