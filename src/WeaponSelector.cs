/*
 * Shows an eight-slot weapon wheel that the bumpers spin and the select button confirms. The
 * constructor turns SwarmGame.CurrentWeapon into wheel state, saves it in
 * SwarmGame.WeaponSelectorSetting and copies it into fields. HandleInput moves the target slot and
 * the highlighted weapon and picks a spin direction. Update animates rotation toward the target
 * and refreshes the unlock flags, and Draw renders the wheel through a rotation matrix with the
 * matching description. LoadContent must run before Draw because it creates the sprite batch and
 * text items, and UnloadContent hands the HUD, map and reticles back to the game.
 */
#region Using Statements
using System;
using System.Security.Permissions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SwarmData;
using SwarmData.Screen;
using SwarmData.Text;
using View = Microsoft.Xna.Framework.Graphics.Viewport;

using Matrix = Microsoft.Xna.Framework.Matrix;
using Quaternion = Microsoft.Xna.Framework.Quaternion;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
#endregion

namespace Swarm
{
    /// <summary>
    /// Wheel state kept on SwarmGame between selector instances; rotation is in radians, the int
    /// fields are slot or weapon indexes 0 to 7, and lastWeapon is written only when a weapon is
    /// accepted.
    /// </summary>
    public class WeaponSelectorSetting
    {
        public float rotation;
        public int rotateWeaponTo;
        public int currentWeapon;
        public int selectedWeapon;
        public int lastWeapon;
    }

    /// <summary>
    /// WeaponSelector
    /// </summary>
    public class WeaponSelector : GameScreen
    {
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Starts false, so the first HandleInput call only sets it to true and input on the frame
        /// the screen opens is ignored.
        /// </summary>
        public bool Active = false;

        /// <summary>
        /// One eighth of a full turn, the angle between adjacent slots; slot n rests at n *
        /// rotAngle.
        /// </summary>
        private float rotAngle = (float)(Math.PI/4f);
        private Vector2 origin = Vector2.Zero;
        /// <summary>
        /// Current wheel angle in radians, applied as a Z rotation in Draw and moved a step at a
        /// time by Update.
        /// </summary>
        private float rotation = 0;

        /// <summary>
        /// Wheel slot the animation heads for; slots count the opposite way to weapon indexes, so
        /// weapon n lives in slot (8 - n) mod 8.
        /// </summary>
        private int rotateWeaponTo = 0;
        /// <summary>
        /// HandleInput sets one direction flag and clears the other; Update clears the flag once
        /// rotation reaches the target.
        /// </summary>
        private bool rotateRight = false;
        private bool rotateLeft = false;
        /// <summary>
        /// Slot the wheel last settled on; Update writes it only when an animation finishes.
        /// </summary>
        private int currentWeapon = 0;
        /// <summary>
        /// Highlighted weapon index 0 to 7, which drives the description text, the unlock check and
        /// the reticle.
        /// </summary>
        private int selectedWeapon = 0;

        SpriteFont messageFont;
        TextItem textMessageItem;
        TextItem textControlsItem;
        string message;
        /// <summary>
        /// Both description arrays and unlocked are indexed by weapon number, in the same order as
        /// the UpdateReticle cases.
        /// </summary>
        String[] weaponDesc=new String[8];
        String[] weaponDescLocked=new String[8];
        String controls;
        bool[] unlocked = new bool[8];

        #region Events
        /// <summary>
        /// Was ok pressed.
        /// </summary>
        public event EventHandler<EventArgs> Accepted;

        /// <summary>
        /// Was the weapon selector cancled.
        /// </summary>
        public event EventHandler<EventArgs> Cancelled;
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public WeaponSelector()
        {
            // The HUD is hidden and the map reset while the selector is up; UnloadContent turns
            // the HUD back on and reactivates the map.
            SwarmGame.CurrentStage.SetVisibleHud(false);
            SwarmGame.Map.Reset();

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
            messageFont = FrameworkCore.FontManager.CreateFont("MessageFont", "Font/SwarmGame_font");
            controls = "\n(A) button OK\n(B) button Cancel";

            // Maps the weapon index to its wheel slot, with 0 staying 0: weapon 3 gives slot 8 - 3
            // = 5.
            if (SwarmGame.CurrentWeapon > 0)
            {
                SwarmGame.WeaponSelectorSetting.currentWeapon = 8 - SwarmGame.CurrentWeapon;
                SwarmGame.WeaponSelectorSetting.rotateWeaponTo = 8 - SwarmGame.CurrentWeapon;
            }
            else
            {
                SwarmGame.WeaponSelectorSetting.currentWeapon = SwarmGame.CurrentWeapon;
                SwarmGame.WeaponSelectorSetting.rotateWeaponTo = SwarmGame.CurrentWeapon;
            }
            if (SwarmGame.CurrentWeapon != 0)
            {
                // The same mapping as an angle: weapon 3 gives 2π - 2π*3/8 = 5π/4, which equals
                // rotAngle * 5, so the wheel opens already resting on that weapon's slot.
                SwarmGame.WeaponSelectorSetting.rotation = ((float)(2 * Math.PI)) - ((float)(2 * Math.PI) * SwarmGame.CurrentWeapon) / 8;
                SwarmGame.WeaponSelectorSetting.selectedWeapon = SwarmGame.CurrentWeapon;
            }
            else
            {
                SwarmGame.WeaponSelectorSetting.rotation = 0;
                SwarmGame.WeaponSelectorSetting.selectedWeapon = 0;
            }
            currentWeapon = SwarmGame.WeaponSelectorSetting.currentWeapon;
            rotateWeaponTo = SwarmGame.WeaponSelectorSetting.rotateWeaponTo;
            rotation = SwarmGame.WeaponSelectorSetting.rotation;
            selectedWeapon = SwarmGame.WeaponSelectorSetting.selectedWeapon;

            UpdateReticle(selectedWeapon);
        }


        /// <summary>
        /// Called on load.
        /// </summary>
        public override void LoadContent()
        {
            // Draw uses this batch, so drawing before LoadContent would hit a null reference.
            spriteBatch = new SpriteBatch(FrameworkCore.Game.GraphicsDevice);
            message = " ";

            // Use the color we want...

                textMessageItem = new TextItem(messageFont, message, 0, 0,
                    new Microsoft.Xna.Framework.Color((byte)136, (byte)217, (byte)224));
                // Both text items are registered with the text manager here and removed again in
                // UnloadContent.
                FrameworkCore.TextManager.AddText(textMessageItem);
                textControlsItem = new TextItem(messageFont, controls, 0, 0,
                    Microsoft.Xna.Framework.Color.White);
                FrameworkCore.TextManager.AddText(textControlsItem);

            // Shown when the weapon is unlocked or SwarmGame.Unlocked is set.
            weaponDesc[0]="           BugSpray     \n\n  Pretty much useless...? ";
            weaponDesc[1]="         M4 Carbine     \n\n       Your standard    \n       assault rifle.   \n    You know the drill  ";
            weaponDesc[2]="          Shotgun      \n\n       Sort of like a    \n         sprinkler...   \n      ...With bullets...";
            weaponDesc[3]="             SMG       \n\n     We'd like to see \n    you shoot anything \n      else this fast   ";
            weaponDesc[4]="           Sniper      \n\n    For those shy bugs\n    that are just out \n         of range.    \n";
            weaponDesc[5]="      Rocket Launcher  \n\n    Makes stuff go boom.\n    Need we say more? ";
            weaponDesc[6]="           Minigun      \n\n     Officially named  \n     Yee Old Faithfull ";
            weaponDesc[7]="         Hammerhead    \n\n          Why yes!     \n       We did get our  \n          thinking     \n   caps on for this one!";

            // The locked variants state the unlock condition and stand in for the description in
            // Draw until the weapon's score flag is set.
            weaponDescLocked[0]="           BugSpray     \n\n                         \n            Locked         ";
            weaponDescLocked[1]="         M4 Carbine     \n\n           Locked         \n     Complete Level 1     \n";
            weaponDescLocked[2]="          Shotgun      \n\n           Locked         \n      20,000 Points       \n";
            weaponDescLocked[3]="             SMG       \n\n           Locked         \n      50,000 Points       \n";
            weaponDescLocked[4]="           Sniper      \n\n           Locked         \n      150,000 Points       \n";
            weaponDescLocked[5]="      Rocket Launcher  \n\n           Locked         \n      200,000 Points       \n";
            weaponDescLocked[6]="           Minigun      \n\n           Locked         \n      500,000 Points       \n";
            weaponDescLocked[7]="         Hammerhead    \n\n           Locked         \n     2,000,000 Points       \n";
            // Called once both text items exist.
            OnSize();
        }

        public override void UnloadContent()
        {
            // Disposes the batch, restores the HUD the constructor hid, and reactivates the map
            // and reticles.
            this.spriteBatch.Dispose();
            this.spriteBatch = null;
            SwarmGame.CurrentStage.SetVisibleHud(true);

            // Removal is skipped when the text manager is gone, but the item references are
            // cleared either way.
            if (FrameworkCore.TextManager != null)
            {
                FrameworkCore.TextManager.RemoveText(textControlsItem);
                FrameworkCore.TextManager.RemoveText(textMessageItem);
            }
            textMessageItem = null;
            textControlsItem = null;
            
            SwarmGame.Map.Active=true;
            SwarmGame.Reticles.Active=true;
        }

        /// <summary>
        ///Handle user input
        /// </summary>
        /// <param name="gameTime">A snapshot of the game timing state.</param>
        public override void HandleInput(GameTime gameTime)
        {
            GameScreenInput input = FrameworkCore.ScreenManager.screenInput[(int)SwarmGame.GamePadUsed];
            if (Active)
            {

                // Right bumper: the target slot steps down and the weapon index steps up, both
                // wrapping within 0 to 7, so weapon 7 in slot 1 becomes weapon 0 in slot 0.
                if (input.MenuRightBumber)
                {
                    rotateLeft = true;
                    rotateRight = false;
                    rotateWeaponTo --;
                    if (rotateWeaponTo <0)
                    {
                        rotateWeaponTo = 7;
                   }
                    selectedWeapon++;
                    if (selectedWeapon > 7)
                    {
                        selectedWeapon = 0;
                    }
                    GameSound.Play(SoundTrack.Select);
                }
                else
                {
                    // Left bumper mirrors the right one: weapon 0 in slot 0 becomes weapon 7 in
                    // slot 1.
                    if (input.MenuLeftBumber)
                    {
                        rotateLeft = false;
                        rotateRight = true;
                        rotateWeaponTo++;
                        if (rotateWeaponTo >7)
                        {
                            rotateWeaponTo = 0;
                        }
                        selectedWeapon--;
                        if (selectedWeapon < 0)
                        {
                            selectedWeapon = 7;
                        }
                        GameSound.Play(SoundTrack.Select);
                    }
                    else
                    {
                        // Select accepts only an unlocked weapon, or any weapon when
                        // SwarmGame.Unlocked is set; on a locked one it falls through to the
                        // cancel check.
                        if (input.MenuSelect && (unlocked[selectedWeapon] || SwarmGame.Unlocked))
                        {
                                SwarmGame.CurrentWeapon = selectedWeapon;
                                SwarmGame.PauseGame = false;
                                // lastWeapon takes the previously stored slot before currentWeapon
                                // is overwritten, and the shared settings then receive this
                                // screen's wheel state.
                                SwarmGame.WeaponSelectorSetting.lastWeapon = SwarmGame.WeaponSelectorSetting.currentWeapon;
                                SwarmGame.WeaponSelectorSetting.currentWeapon = currentWeapon;
                                SwarmGame.WeaponSelectorSetting.rotateWeaponTo = rotateWeaponTo;
                                SwarmGame.WeaponSelectorSetting.rotation = rotation;
                                SwarmGame.WeaponSelectorSetting.selectedWeapon = selectedWeapon;
                                if (Accepted != null)
                                {
                                    Accepted(this, EventArgs.Empty);
                                }
                                UpdateReticle(selectedWeapon);
                                this.ExitScreen();
                        }
                        else
                        {
                            // Cancel leaves SwarmGame.CurrentWeapon and the shared wheel settings
                            // as they were, but still unpauses the game.
                            if (input.MenuCancel)
                            {
                                SwarmGame.PauseGame = false;
                                if (Cancelled != null)
                                {
                                    Cancelled(this, EventArgs.Empty);
                                }
                                this.ExitScreen();
                            }
                        }
                    }
                }
            }
            else
            {
                Active = true;
            }

            base.HandleInput(gameTime);
        }//end HandleInput

        /// <summary>
        /// Switches the global reticle to the one for a weapon index; values outside 0 to 7 match
        /// no case and leave the reticle unchanged.
        /// </summary>
        private void UpdateReticle(int weaponNumber)
        {
            switch (weaponNumber)
            {// 0 = BugSpray, 1 = M4, 2 = Shotgun, 3 = SMG, 4 = Sniper, 5 = Rocket Launcher, 6 = Mini gun, 7 = Hammer Head
            case 0:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.BugSpray);
                    break;
            case 1:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.M4);
                    break;
            case 2:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.ShotGun);
                    break;
            case 3:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.SMG);
                    break;
            case 4:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.Sniper);
                    break;
            case 5:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.RocketLauncher);
                    break;
            case 6:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.MiniGun);
                    break;
            case 7:
                    SwarmGame.Reticles.SwitchReticle(ReticleType.HammerHead);
                    break;

            }

        }//end UpdateReticle

        /// <summary>
        /// Update.
        /// </summary>
        /// <param name="gameTime">A snapshot of the game timing state.</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            SwarmGame.SinglePlayer.CurrentWeapon.Update(gameTime);
            if (rotateRight)
            {
                // Ticks are 100-nanosecond units, so the wheel turns one slot per 0.1 s; a 1/60 s
                // frame of about 166,667 ticks adds about 0.13 rad.
                rotation += rotAngle * gameTime.ElapsedGameTime.Ticks/1000000;
                // Slot 0 is reached from slot 7 going up, so the stop test uses 2π instead of 0,
                // and rotation then snaps back to 0.
                if (rotateWeaponTo == 0)
                {
                    if (rotation >=MathHelper.TwoPi)
                    {
                        currentWeapon = rotateWeaponTo;
                        rotation = rotAngle * rotateWeaponTo;
                        rotateRight = false;
                    }
                }
                else
                {
                    // Snapping to the exact slot angle removes any overshoot from the last frame
                    // step.
                    if (rotation >= rotAngle * rotateWeaponTo)
                    {
                        currentWeapon = rotateWeaponTo;
                        rotation = rotAngle * rotateWeaponTo;
                        rotateRight = false;
                    }
                }
            }
            if (rotateLeft)
            {
                rotation -= rotAngle * gameTime.ElapsedGameTime.Ticks/ 1000000;
                // Slot 7 is reached from slot 0 going down, so rotation stops at -rotAngle, the
                // same direction as 7 * rotAngle, and is then set to 7 * rotAngle.
                if (rotateWeaponTo == 7)
                {
                    if (rotation <= -rotAngle)
                    {
                        currentWeapon = rotateWeaponTo;
                        rotation = rotAngle * rotateWeaponTo;
                        rotateLeft = false;
                    }
                }
                else
                {
                    if (rotation <= rotAngle * rotateWeaponTo)
                    {
                        currentWeapon = rotateWeaponTo;
                        rotation = rotAngle * rotateWeaponTo;
                        rotateLeft = false;
                    }
                }
            }
            // The unlock flags are read again from the scores on every Update; HandleInput and
            // Draw use this array, which is all false until the first Update runs.
            unlocked[0] = SwarmGame.scores.BugSprayUnlocked;
            unlocked[1] = SwarmGame.scores.M4Unlocked;
            unlocked[2] = SwarmGame.scores.ShotgunUnlocked;
            unlocked[3] = SwarmGame.scores.SMGUnlocked;
            unlocked[4] = SwarmGame.scores.SniperUnlocked;
            unlocked[5] = SwarmGame.scores.RocketLauncherUnlocked;
            unlocked[6] = SwarmGame.scores.MiniGunUnlocked;
            unlocked[7] = SwarmGame.scores.HammerHeadUnlocked;



            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Called when graphics device device is set to draw.
        /// </summary>
        /// <param name="gameTime">A snapshot of the game timing state.</param>
        public override void Draw(GameTime gameTime)
        {
            FrameworkCore.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            // The description follows selectedWeapon, so it changes as soon as a bumper is
            // pressed, before the wheel finishes turning.
            if (unlocked[selectedWeapon] || SwarmGame.Unlocked)
            {
                textMessageItem.Text = weaponDesc[selectedWeapon];
            }
            else
            {
                textMessageItem.Text = weaponDescLocked[selectedWeapon];
            }

            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            // A square as tall as the viewport, centered horizontally: at 1920x1080 it spans x 420
            // to 1500, and its center (960, 540) is the pivot for the wheel.
            Rectangle rect = new Rectangle((viewport.Width - viewport.Height) / 2, 0,viewport.Height, viewport.Height);
            Vector2 centerScreen = new Vector2(viewport.Height/2+rect.X, viewport.Height/2);         // Ok, I just need the screen center.
            Vector3 centerScreen3 = new Vector3(centerScreen, 0.0f);        // with the Z as well.

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);      // This will draw the background of the Weapon Selector. It is a graphic of the HUD background.
            // The HUD background is drawn at alpha 55 under an opaque frame, both stretched over
            // the square.
            spriteBatch.Draw(SwarmGame.backgroundTexture, rect, new Microsoft.Xna.Framework.Color((byte)255, (byte)255, (byte)255, Convert.ToByte(55)));
            spriteBatch.Draw(SwarmGame.frameTexture, rect, new Microsoft.Xna.Framework.Color((byte)255, (byte)255, (byte)255, Convert.ToByte(255)));
            // The info panel is inset by 4.5% and 2.7% of the square's side and sized to 92% of
            // the viewport height: at 1080 that is a 993-pixel square offset by 48 and 29.
            rect.X += (int)(rect.Height*0.045f);
            rect.Y += (int)(rect.Height*0.027f);
            rect.Height = (int)(0.92f*viewport.Height);
            rect.Width = (int)(0.92f*viewport.Height);

            spriteBatch.Draw(SwarmGame.infoTexture, rect, new Microsoft.Xna.Framework.Color((byte)255, (byte)255, (byte)255, Convert.ToByte(55)));
            spriteBatch.End();

            Microsoft.Xna.Framework.Color fontColor = new Microsoft.Xna.Framework.Color((byte)155, (byte)155, (byte)155, TransitionAlpha);

           //The draw to the screen when rotating, the wheel. Aligns into its own SpriteBatch begin..code.
            Vector2 wheelCenter =  new Vector2(SwarmGame.wheelTexture.Height/2 , SwarmGame.wheelTexture.Height/2);
            // Sprite scale grows with viewport height, about 1.19 at 1080; the gun icons use 70%
            // of it.
            Vector2 wheelSize = new Vector2(viewport.Height * 0.0011f, viewport.Height * 0.0011f);

            // Moves the pivot to the origin, rotates by the current wheel angle and moves it back,
            // so all eight slots spin together about the screen center.
            Matrix transformation = Matrix.CreateTranslation(-centerScreen3) * Matrix.CreateRotationZ(rotation) * Matrix.CreateTranslation(centerScreen3);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, transformation);

            // Each slot sprite is turned by its own slot angle so its orientation follows its
            // place on the circle, and the matrix adds the wheel rotation on top.
            for (int x=0;x<8;x++)
            {
                Vector2 vecGuns=CalcRectangle(x);
                spriteBatch.Draw(SwarmGame.gunTexture[x], vecGuns, null, fontColor, x * rotAngle, wheelCenter, wheelSize*0.7f, SpriteEffects.None, 0f);
                spriteBatch.Draw(SwarmGame.wheelTexture, vecGuns, null, fontColor, x * rotAngle, wheelCenter, wheelSize , SpriteEffects.None, 0f);
                // Unlocked slots are drawn a second time, a lighter wheel with the gun on top, so
                // they stand out from the grey locked ones.
                if (unlocked[x] || SwarmGame.Unlocked)
                {
                    spriteBatch.Draw(SwarmGame.wheelTexture, vecGuns, null, new Microsoft.Xna.Framework.Color((byte)200, (byte)200, (byte)200, fontColor.A), x * rotAngle, wheelCenter, wheelSize, SpriteEffects.None, 0f);
                    spriteBatch.Draw(SwarmGame.gunTexture[x], CalcRectangle(x), null, fontColor, x * rotAngle, wheelCenter, wheelSize*0.7f, SpriteEffects.None, 0f);
                }
            }//end for
            spriteBatch.End();

            //the testEffect is here for the fade out for the Weapon Selector.
            Microsoft.Xna.Framework.Color testEffect = textMessageItem.Color;
            textMessageItem.Color = new Microsoft.Xna.Framework.Color(testEffect.R, testEffect.G, testEffect.B, TransitionAlpha);
            Microsoft.Xna.Framework.Color testEffect2 = textControlsItem.Color;
            textControlsItem.Color = new Microsoft.Xna.Framework.Color(testEffect2.R, testEffect2.G, testEffect2.B, TransitionAlpha);
            //END of the fade for the Weapon Selector.
        }//end DRAW
        
        /// <summary>
        /// Calculates the position of a weapon on the wheel.
        /// </summary>
        private Vector2 CalcRectangle(int pos)
        {
            Viewport viewport = FrameworkCore.ScreenManager.GraphicsDevice.Viewport;
            // calculates the distance from middle of screen for weapons on the wheel. The 0.305 scalar is used as we want to leave som egap for the fading in and out transitions in Weapon Selector.
            int distanceFromCenterX = (int)((viewport.Height*0.305f) * System.Math.Cos((rotAngle * pos) - (float)(Math.PI / 2)));
            int distanceFromCenterY = (int)((viewport.Height*0.305f) * System.Math.Sin((rotAngle * pos) - (float)(Math.PI / 2)));
            // An angle of rotAngle * pos minus π/2 puts slot 0 straight above center because
            // screen Y grows downward; at 1920x1080 the radius is 329, slot 0 lands at (960, 211)
            // and slot 2 at (1289, 540), so the slots advance clockwise.
            return new Vector2(distanceFromCenterX + (viewport.Width / 2), distanceFromCenterY + (viewport.Height / 2));// Calculate the part of the wheel
        }// end CalcRectangle(pos)

        public override void OnSize(Rectangle newRect)
        {
            Vector2 viewSize = new Vector2(FrameworkCore.ViewWidth, FrameworkCore.ViewHeight);
            // Text scale is relative to a 1920x1080 layout, so 1280x720 gives about 0.67 on both
            // axes.
            Vector2 scale = new Vector2(FrameworkCore.ViewWidth/1920f,FrameworkCore.ViewHeight/1080f)*1.0f;
            // Measures the text the items hold at the time of the call, not the descriptions Draw
            // puts in later.
            Vector2 textMessageSize = messageFont.MeasureString(textMessageItem.Text)* scale;
            Vector2 textControlsSize = messageFont.MeasureString(textControlsItem.Text)* scale;
            Vector2 totalControlSize =new Vector2(System.Math.Max(textMessageSize.X, textControlsSize.X), (textMessageSize.Y + textControlsSize.Y) );

            textMessageItem.Position= new Vector2(FrameworkCore.ViewWidth * 0.385f, FrameworkCore.ViewHeight * 0.350f);
            textMessageItem.Font= messageFont;
            textMessageItem.Scale=scale.X*1.3f;
            
            // The controls text starts one measured message height below the message, at the same
            // X.
            textControlsItem.Position= new Vector2(textMessageItem.Position.X,textMessageItem.Position.Y + textMessageSize.Y*1.0f);
            textControlsItem.Font= messageFont;
            textControlsItem.Scale=scale.Y;
        }//end OnSize
      } //end class WeaponSelector
}// end Swarm
