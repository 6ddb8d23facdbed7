/*
 * Base type for level objects, holding position, motion, rolling and surface-contact state, jump
 * tuning and draw settings that subclasses fill in. Initialise resets the shared state and then
 * calls the ObjectConstructor hook, while Update and Draw run the ClassUpdate and ClassDraw hooks
 * only for objects whose ignore flag is false. Update hands the nested object arrays to
 * ClassUpdate and returns whatever it gives back, so callers must keep the returned arrays.
 * CalculateRotSpeed couples the object's spin with its linear speed along the surface it touches,
 * blending the two by surfaceFriction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;

namespace Explodimals
{
    class GameObject
    {
        public Vector2 pos;
        public Vector2 speed;
        public float rot;
        public float rotSp;
        public float size;
        public float depth;
        public Color col;
        public float alpha;
        public bool remove;

        public Material material;

        public Texture2D tex;

        public bool drawn = true;

        public bool moving;
        public int supported;

        public float mass;

        /// <summary>
        /// Draw requires a value above 0; it starts at 2, the same value the base IsOnScreen
        /// returns.
        /// </summary>
        public int onScreen = 2;

        public bool collided;

        public bool canJump = true;


        public float maxSpeed;

        /// <summary>
        /// When true, Update and Draw skip the object and Arrow.Update leaves it out of its
        /// nearest-target search.
        /// </summary>
        public bool ignore;

        public Vector2 lastMove;
        public float width;

        public bool seen;

        public Vector2 surfaceAngle;
        public Vector2 avgSurfaceAngle;
        /// <summary>
        /// Selects the branch in CalculateRotSpeed: 0 is normal rolling, 1 is sliding, and any
        /// other value forces a direction.
        /// </summary>
        public int forcedAngle;

        public float surfaceFriction;
        public float rollingFriction;

        public Vector2 avgJumpAngle;
        public Vector2 jumpAngle;


        public float canJumpTime;
        public float maxJumpTime = 15;

        public float jumpSpeed;
        public float maxJumpSpeed = 16;

        public Body body;


        public bool hasCollided;


        public GameObject()
        {

        }


        public GameObject Copy()
        {
            return new GameObject();
        }

        /// <summary>
        /// ObjectConstructor runs before ignore is set to true and seen to false, so the object
        /// ends up ignored whatever the hook did. A pos left at zero moves to the screen centre,
        /// e.g. (640, 360) on a 1280x720 screen. material and tex come from the first entry of
        /// ObjectHandler.materials.
        /// </summary>
        public void Initialise()
        {
            col = Color.White;
            alpha = 1;
            depth = 0;
            rot = 0;
            speed = Vector2.Zero;
            if (pos == Vector2.Zero)
            {
                pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
            }
            moving = false;
            material = ObjectHandler.materials[0];

            tex = material.tex[0];
            ObjectConstructor();
            ignore = true;
            seen = false;
        }

        /// <summary>
        /// Unlike the parameterless version this leaves ignore, seen and tex as they were; size is
        /// set to 100 before the hook so a subclass can override it.
        /// </summary>
        public void Initialise(Material m)
        {
            col = Color.White;
            alpha = 1;
            depth = 0;
            rot = 0;
            speed = Vector2.Zero;
            if (pos == Vector2.Zero)
            {
                pos = new Vector2(Game1.scrW / 2, Game1.scrH / 2);
            }
            material = m;
            size = 100;
            moving = false;

            ObjectConstructor();
        }

        public virtual void ObjectConstructor()
        {

        }

        public virtual string ToString()
        {
            return "";
        }

        public GameObject[][] Update(GameObject[][] objects, float timeMultiple)
        {
            if (!ignore)
            {
                objects = ClassUpdate(objects, timeMultiple);
            }

            return objects;
        }

        /// <summary>
        /// size acts as a diameter, so circum is the distance covered by one full turn.
        /// </summary>
        void CalculateRotSpeed(float timeMultiple)
        {
            float circum = (float)(Math.PI * size);

            if (supported >= 2 && forcedAngle == 0)
            {
                // surfaceAngle scaled by its own Y component, gravity and friction gives the
                // downhill pull; it is added only for Thing instances and only when
                // Physics.checkNewPos returns 2 for the trial speed.
                Vector2 falling = surfaceAngle * surfaceAngle.Y * ObjectHandler.gravity.Length() * surfaceFriction;

                if (falling.Length() > 0 && (this.GetType().Name == "Thing") && Physics.checkNewPos((Thing)this, null, speed + falling + new Vector2(0, -1), ObjectHandler.obj[0], ObjectHandler.obj[2]) == 2)
                {
                    speed += falling;
                }
            }

            if (forcedAngle == 0) //normal movement
            {
                

                float spd = Vector2.Dot(surfaceAngle, speed);

                // Radians turned this step: distance along the surface over the circumference,
                // times 2π. Example: size 100 gives circum of about 314.16, so spd 10 with
                // timeMultiple 1 gives about 0.2 rad.
                float rotation = (spd * timeMultiple) / circum * 2 * (float)Math.PI;

                // surfaceFriction weights the previous spin; the remainder comes from the newly
                // rolled rotation.
                rotSp = (rotSp * surfaceFriction + rotation * (1 - surfaceFriction));

                // Converts the blended spin back to a linear speed per time unit, the inverse of
                // the rotation step above.
                float realMoveSpdInPixelsLikeHowFarDidYouJustMove = (circum * (rotSp / (2 * (float)Math.PI))) / timeMultiple;

                // For surfaces with positive X, or no surface, speed blends toward rolling along
                // the surface (with no surface it is only scaled by surfaceFriction); otherwise
                // speed is projected onto the surface direction.
                if (surfaceAngle.X > 0 || surfaceAngle.Length() == 0)
                {
                    speed = speed * surfaceFriction + surfaceAngle * realMoveSpdInPixelsLikeHowFarDidYouJustMove * (1 - surfaceFriction);
                }
                else
                {
                    float vert = Vector2.Dot(surfaceAngle, speed);
                    speed = surfaceAngle * vert;
                }


                // The clamp to ±π/4 comes after speed has been set, so it limits the spin used on
                // the next call.
                if (rotSp > MathHelper.PiOver4)
                {
                    rotSp = MathHelper.PiOver4;
                }
                else if (rotSp < -MathHelper.PiOver4)
                {
                    rotSp = -MathHelper.PiOver4;
                }
            }
            else if(forcedAngle == 1) //slide downhill
            {
                float realMoveSpdInPixelsLikeHowFarDidYouJustMove = (circum * (rotSp / (2 * (float)Math.PI))) / timeMultiple;

                if (surfaceAngle.Length() > 0)
                {
                    if (surfaceAngle.X > 0)
                    {
                        speed = speed * surfaceFriction + surfaceAngle * realMoveSpdInPixelsLikeHowFarDidYouJustMove * (1 - surfaceFriction);
                    }
                    else
                    {
                        float vert = Vector2.Dot(surfaceAngle, speed);
                        // Only movement with a positive component along the surface is kept;
                        // otherwise speed is left unchanged.
                        if (vert > 0)
                        {
                            speed = surfaceAngle * vert;
                        }
                    }
                }
                else
                {
                    speed.X = speed.X * surfaceFriction + realMoveSpdInPixelsLikeHowFarDidYouJustMove * (1 - surfaceFriction);
                }

                // While jumpSpeed is nonzero and below maxJumpSpeed, Y speed is lowered by 1 per
                // call.
                if (jumpSpeed < maxJumpSpeed && jumpSpeed != 0)
                {
                    speed.Y -= 1;
                }
            }
            else //forced angle
            {
                float realMoveSpdInPixelsLikeHowFarDidYouJustMove = (circum * (rotSp / (2 * (float)Math.PI))) / timeMultiple;

                if (realMoveSpdInPixelsLikeHowFarDidYouJustMove != 0) //forced to go a certain direction
                {
                    // fric grows with the gap between current and rolling speed and weights the
                    // current speed. Example: speed.X 10 and rolling speed 1 give fric 3, so the
                    // old term counts three times against one for the rolling term.
                    float fric = (float)Math.Sqrt(Math.Abs(speed.X - realMoveSpdInPixelsLikeHowFarDidYouJustMove));

                    if (surfaceAngle.Length() > 0)
                    {
                        if (surfaceAngle.X > 0)
                        {
                            speed = (fric * (speed * surfaceFriction) + surfaceAngle * realMoveSpdInPixelsLikeHowFarDidYouJustMove * (1 - surfaceFriction)) / (fric + 1);
                        }
                        else
                        {
                            float vert = Vector2.Dot(surfaceAngle, speed);
                            speed = surfaceAngle * vert;
                        }
                    }
                    else
                    {
                        speed.X = (fric * (speed.X * surfaceFriction) + realMoveSpdInPixelsLikeHowFarDidYouJustMove * (1 - surfaceFriction)) / (fric + 1);
                    }
                }
            }
        }

        public virtual int IsOnScreen()
        {
            return 2;
        }

        public virtual void InitialiseBody(FarseerPhysics.Dynamics.World world)
        {

        }


        public virtual GameObject[][] ClassUpdate(GameObject[][] objects, float timeMultiple)
        {
            return objects;
        }


        public virtual void SetupTex()
        {

        }

        /// <summary>
        /// Limits a displacement to maxSpeed while keeping its direction. Example: maxSpeed 5 and v
        /// (6, 8) of length 10 give a move of (3, 4).
        /// </summary>
        public void Move(Vector2 v)
        {
            if (v.Length() > maxSpeed)
            {
                Vector2 norm = v;
                norm.Normalize();
                norm *= maxSpeed;

                pos += norm;
            }
            else
                pos += v;
        }

        public virtual bool Same(GameObject g)
        {
            return g.Equals(this);
        }

        public void Draw(Render3D r, Texture2D dot, Vector2 scr)
        {
            // Polygons with sharesTex of 0 or more skip their own texture but still run ClassDraw.
            if (!ignore && onScreen > 0 && drawn)
            {
                bool skip = false;
                if (this.GetType().Name == "Polygon" && ((Polygon)this).sharesTex >= 0)
                {
                    skip = true;
                }

                if (!skip && tex != null)
                {
                    SetupTex();

                    if (Game1.stealthMode)
                    {
                        // Scale width / tex.Width draws the texture exactly width pixels wide,
                        // centred on pos; stealth mode tints it black.
                        r.AddTex(tex, depth, pos, width / tex.Width, Color.Black, alpha, rot, new Vector2(tex.Width / 2, tex.Height / 2));
                    }
                    else
                    {
                        r.AddTex(tex, depth, pos, width / tex.Width, col, alpha, rot, new Vector2(tex.Width / 2, tex.Height / 2));
                    }
                }

                ClassDraw(r, dot);
            }
        }

        public virtual void ClassDraw(Render3D r, Texture2D dot)
        {

        }


    }
}
