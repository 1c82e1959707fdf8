/*
 * Simulates and draws the player-controlled climber on the world's height-field terrain. Game1
 * calls Update once per frame. Update first branches on ground state, then on action state: walk
 * or stop, slip, or trip. It reads keys from Game1.instance and asks World.instance for incline,
 * wind and height. It then moves the climber, snaps it to the ground and sets victory near the end
 * of the terrain. Slip, Trip and Jump switch states and play sounds. Draw renders the current
 * animFrame from a one-row sprite sheet, with world Y pointing up and PIXEL_SIZE screen pixels per
 * unit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Whistlers {
    public class Climber {

        /// <summary>
        /// OnGround is the first member, so a new Climber starts on the ground and its first Update
        /// snaps pos.Y to the terrain height.
        /// </summary>
        public enum GroundState
        {
            OnGround, InAir
        };
        /// <summary>
        /// Stopped is the default. Stopped and Walking share one branch of Update; Slipping and
        /// Tripping block walking and jumping until they return to Stopped.
        /// </summary>
        public enum ActionState { 
            Stopped, Walking, Slipping, Tripping 
        };

        public Vector2 pos;
        public Vector2 velocity;

        public GroundState groundState;
        public ActionState actionState;

        /// <summary>
        /// Seconds since Trip was called; Trip resets it, and the tripping state ends once it
        /// exceeds TRIP_TIME.
        /// </summary>
        public float timeSinceTrip = 0;

        /// <summary>
        /// Drives the two-frame walk and slide cycles and the trip frame change; it grows every
        /// grounded frame and is reset on stop, slip and trip.
        /// </summary>
        public float timeSinceAnimStart = 0;
        public int animFrame = 0;

        public const int SPRITE_WIDTH = 21;
        public const int SPRITE_HEIGHT = 21;
        /// <summary>
        /// Screen pixels per world unit; positions and sprite sizes are multiplied by it when
        /// drawing.
        /// </summary>
        public const int PIXEL_SIZE = 4;

        private bool flipTex = false;

        /// <summary>
        /// Frame indices into the sprite sheet; the source rectangle starts at index times
        /// SPRITE_WIDTH.
        /// </summary>
        const int ANIM_STOPPED = 0;
        const int ANIM_WALK1 = 1;
        const int ANIM_WALK2 = 2;
        const int ANIM_SLIDE1 = 3;
        const int ANIM_SLIDE2 = 4;
        const int ANIM_TRIP1 = 5;
        const int ANIM_TRIP2 = 6;

        /// <summary>
        /// Frame duration is this divided by horizontal speed, so faster movement animates faster:
        /// at 30 units/s each frame lasts 0.25 s.
        /// </summary>
        const float WALK_ANIM_SPEED_MULTIPLIER = 7.5f;
        const float SLIP_ANIM_SPEED_MULTIPLIER = 7.5f;
        const float TRIP_ANIM_SPEED = 0.1f;

        const float GRAVITY = 400;

        const float START_SPEED = 30;
        /// <summary>
        /// 120 units/s², so walking from START_SPEED gains 30 units/s every quarter second.
        /// </summary>
        const float ACCEL = START_SPEED / 0.25f;

        /// <summary>
        /// Trip threshold on the incline, lowered by TRIP_SPEED_MULTIPLIER for each unit/s above
        /// MIN_TRIP_SPEED: at 100 units/s it is 2 - 40*0.0125 = 1.5.
        /// </summary>
        const float TRIP_INCLINE = 2;
        const float MIN_TRIP_SPEED = 60;
        const float TRIP_SPEED_MULTIPLIER = 0.0125f;
        const float TRIP_TIME = 1;

        const float JUMP_STRENGTH = 150;

        /// <summary>
        /// SLIP_MULTIPLIER and SLIP_FRICTION are applied once per Update call and are not scaled by
        /// dt.
        /// </summary>
        const float SLIP_INCLINE = 1.5f;
        const float SLIP_MULTIPLIER = 40;
        const float SLIP_FRICTION = 10;

        const float TRIP_FRICTION = 1000;

        /// <summary>
        /// Wind takes (wind*GRAVITY)^WIND_POWER*WIND_MULTIPLIER off velocity.X per update; a wind
        /// of 0.01 gives 4^1.5*0.5 = 4 units/s.
        /// </summary>
        const float WIND_POWER = 1.5f;
        const float WIND_MULTIPLIER = 0.5f;

        public Climber(Vector2 pos) {
            this.pos = pos;
        }

        /// <summary>
        /// Advances one frame of dt seconds in this order: state-specific velocity changes, wind,
        /// integration, then ground snapping, so the ground check sees the moved position.
        /// </summary>
        public void Update(float dt) {
            if (groundState == GroundState.InAir) {
                velocity.Y -= GRAVITY * dt;
            }
            else if (groundState == GroundState.OnGround) {
                // Grounded vertical motion comes only from snapping to the terrain below, so
                // vertical speed is discarded.
                velocity.Y = 0;
                timeSinceAnimStart += dt;
                if (actionState == ActionState.Stopped || actionState == ActionState.Walking) {
                    if(Game1.instance.keyboardState.IsKeyDown(Keys.Right)) {
                        // Math.Max jumps straight to START_SPEED from rest or from leftward
                        // motion, then acceleration adds to it; no upper speed limit is applied
                        // here.
                        velocity.X = Math.Max(velocity.X, START_SPEED);
                        velocity.X += ACCEL * dt;
                        actionState = ActionState.Walking;
                        flipTex = false;
                    }
                    else if(Game1.instance.keyboardState.IsKeyDown(Keys.Left)) {
                        velocity.X = Math.Min(velocity.X, -START_SPEED);
                        velocity.X -= ACCEL * dt;
                        actionState = ActionState.Walking;
                        flipTex = true;
                    } else {
                        // With no direction key the climber stops at once and the walk cycle
                        // restarts from frame 0.
                        velocity.X = 0;
                        actionState = ActionState.Stopped;
                        timeSinceAnimStart = 0;
                        animFrame = ANIM_STOPPED;
                    }

                    //animation (only for walking)
                    if (actionState == ActionState.Walking) {
                        // At 60 units/s animTime is 0.125 s: WALK1 shows for the first 0.125 s and
                        // WALK2 for the next, then the timer wraps.
                        float animTime = WALK_ANIM_SPEED_MULTIPLIER / Math.Abs(velocity.X);
                        if (timeSinceAnimStart > animTime * 2) {
                            timeSinceAnimStart -= animTime * 2;
                            animFrame = ANIM_WALK1;
                        } else if (timeSinceAnimStart > animTime) {
                            // The guard plays the step sound once per cycle, on entering WALK2.
                            if (animFrame != ANIM_WALK2) {
                                Game1.instance.stepSound.Play();
                                animFrame = ANIM_WALK2;
                            }
                        } else {
                            animFrame = ANIM_WALK1;
                        }
                    }

                    //if slippery, slip
                    if (World.instance.getSmoothedIncline(pos.X, 2) > SLIP_INCLINE) {
                        Slip();
                    }
                    //if he should trip but is not going to slip, trip
                    if (velocity.X > MIN_TRIP_SPEED && 
                            World.instance.getSmoothedIncline(pos.X, 1) > TRIP_INCLINE - (velocity.X-MIN_TRIP_SPEED) * TRIP_SPEED_MULTIPLIER &&
                            World.instance.getSmoothedIncline(pos.X + 1, 2) < SLIP_INCLINE &&
                            World.instance.getSmoothedIncline(pos.X + 2, 2) < SLIP_INCLINE) 
                    {
                        Trip();
                    }
                    // Jumping is allowed only if neither Slip nor Trip fired this frame.
                    if (actionState != ActionState.Tripping && actionState != ActionState.Slipping && Game1.instance.keyboardState.IsKeyDown(Keys.Space))
                    {
                        Jump();
                    }
                }
                else if (actionState == ActionState.Slipping) {
                    // Each update subtracts 40 times the smoothed incline and adds 10, so
                    // velocity.X keeps falling while the incline exceeds 0.25. Slipping ends only
                    // when the accumulated value turns positive; an incline of 2 changes it by -70
                    // per update.
                    velocity.X -= SLIP_MULTIPLIER * World.instance.getSmoothedIncline(pos.X, 2);
                    velocity.X += SLIP_FRICTION;
                    if (velocity.X > 0) {
                        actionState = ActionState.Stopped;
                    }

                    //animation
                    float animTime = SLIP_ANIM_SPEED_MULTIPLIER / Math.Abs(velocity.X);
                    if (timeSinceAnimStart > animTime * 2) {
                        timeSinceAnimStart -= animTime * 2;
                        animFrame = ANIM_SLIDE1;
                    }
                    else if (timeSinceAnimStart > animTime) {
                        if (animFrame != ANIM_SLIDE2) {
                            Game1.instance.stepSound.Play();
                            animFrame = ANIM_SLIDE2;
                        }
                    }
                    else {
                        animFrame = ANIM_SLIDE1;
                    }
                }
                else if (actionState == ActionState.Tripping) {
                    // Friction of 1000 units/s² stops a 100 units/s trip in 0.1 s, but the state
                    // lasts TRIP_TIME regardless.
                    timeSinceTrip += dt;
                    velocity.X = Math.Max(0, velocity.X - TRIP_FRICTION * dt);
                    if(timeSinceTrip > TRIP_TIME) {
                        actionState = ActionState.Stopped;
                    }

                    //animation
                    if(timeSinceAnimStart > TRIP_ANIM_SPEED) {
                        animFrame = ANIM_TRIP2;
                    } else {
                        animFrame = ANIM_TRIP1;
                    }
                }
            }

            //wind
            if (groundState == GroundState.InAir || actionState == ActionState.Walking) {
                float windx = Math.Max(0, World.instance.GetWind(pos.X / PIXEL_SIZE, pos.Y / PIXEL_SIZE) * GRAVITY);
                velocity.X -= (float)Math.Pow(windx, WIND_POWER) * WIND_MULTIPLIER;
            }
            
            //calculate movement
            pos += velocity * dt;

            //check ground
            if(pos.Y < World.instance.getHeight(pos.X)) {
                groundState = GroundState.OnGround;
            }
            if(groundState == GroundState.OnGround) {
                pos.Y = World.instance.getHeight(pos.X);
            }

            //going over winning height
            if (pos.X > World.instance.heights.Length - 110) {
                Game1.instance.gameOver = true;
                Game1.instance.victorySound.Play();
            }
        }

        /// <summary>
        /// Draws under Game1's Y-flipped transform. The destination starts SPRITE_HEIGHT*PIXEL_SIZE
        /// above the feet with a negative height, and the flipped branch moves X to the right edge
        /// with a negative width to mirror the sprite.
        /// </summary>
        public void Draw(SpriteBatch b) {
            if (!flipTex) {
                b.Draw(Game1.instance.mariaTexture,
                    new Rectangle((int)pos.X * PIXEL_SIZE + 2 - SPRITE_WIDTH * PIXEL_SIZE / 2, (int)pos.Y * PIXEL_SIZE + SPRITE_HEIGHT * PIXEL_SIZE, SPRITE_WIDTH * PIXEL_SIZE, -SPRITE_HEIGHT * PIXEL_SIZE),
                    new Rectangle(animFrame * SPRITE_WIDTH, 0, SPRITE_WIDTH, SPRITE_HEIGHT),
                    Color.White);
            } else {
                b.Draw(Game1.instance.mariaTexture,
                    new Rectangle((int)pos.X * PIXEL_SIZE + 2 + SPRITE_WIDTH * PIXEL_SIZE / 2, (int)pos.Y * PIXEL_SIZE + SPRITE_HEIGHT * PIXEL_SIZE, -SPRITE_WIDTH * PIXEL_SIZE, -SPRITE_HEIGHT * PIXEL_SIZE),
                    new Rectangle(animFrame * SPRITE_WIDTH, 0, SPRITE_WIDTH, SPRITE_HEIGHT),
                    Color.White);
            }
        }

        /// <summary>
        /// Starting a slip discards horizontal speed and restarts the slide animation.
        /// </summary>
        public void Slip() {
            actionState = ActionState.Slipping;
            velocity.X = 0;
            timeSinceAnimStart = 0;

            Game1.instance.slipSound.Play();
        }
        /// <summary>
        /// Resets both timers so the trip lasts TRIP_TIME and starts on TRIP1.
        /// </summary>
        public void Trip() {
            actionState = ActionState.Tripping;
            timeSinceTrip = 0;
            timeSinceAnimStart = 0;

            Game1.instance.tripSound.Play();
        }
        /// <summary>
        /// Leaves the ground at 150 units/s upward; gravity of 400 gives a peak after 0.375 s,
        /// about 28 units up on flat ground.
        /// </summary>
        public void Jump() {
            groundState = GroundState.InAir;
            velocity.Y = JUMP_STRENGTH;

            Game1.instance.jumpSound.Play();
        }
    }
}
