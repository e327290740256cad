/*
 * Keeps the on-screen state of a tile-based Xamarin.Forms minigame and builds the views it needs.
 * MapData creates its heads-up views in field initialisers. Its constructor then nests the timer
 * and score images into one row and places the countdown background and text in the centre of a
 * 3x3 overlay grid. StartingTimer and StartingTimerBottom must run after the constructor, since
 * they overwrite the rows it adds. Each Tile animates its sprite by writing frames alternately
 * into two stacked images and swapping their opacity on the UI thread. GamePlayer holds movement
 * state and five pose images that PlayerAnim shows by opacity, while the static helpers size the
 * controller and play area from Globals and build avatar pose images from an avatar index plus a
 * name suffix.
 */
using SolnoNix.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolnoNix.Classes
{   
    /// <summary>
    /// Groups the minigame's nested data types, the enums for movement and player poses, and static
    /// helpers that size the controller and play area and build avatar images; it holds no instance
    /// state of its own.
    /// </summary>
    class MinigameMapHandler
    {
        /// <summary>
        /// Per-game state container: the field initialisers create the views, the constructor wires
        /// them into the timer row and the countdown overlay, and the game then reads and changes
        /// tiles, sizes and score images through the public fields.
        /// </summary>
        public class MapData
        {
            /// <summary>
            /// One board cell. Position and size default to 20,15 and 10x3, and IsBlocked starts
            /// true, so a new tile blocks until the caller clears it; its sprite is animated
            /// through two stacked images, TileEnemy1 and TileEnemy2, that trade opacity.
            /// </summary>
            public class Tile
            {
                public int X = 20;
                public int Y = 15;
                public int Width = 10;
                public int Height = 3;
                public Image TileImage;
                /// <summary>
                /// Only IsBlocked starts true; every other flag starts false and EnemySpeed,
                /// EnemyMoveCounter, Direction and EnemyMadCounter start at zero, so a fresh tile
                /// is a plain blocking tile until the caller changes it.
                /// </summary>
                public bool IsBlocked = true;
                public bool PrevIntersected = false;
                public bool IsFinish = false;
                public bool IsEnemy = false;
                public bool IsFriendly = false;
                public bool IsArrow = false;
				public bool IsMoving = false;
				public bool IsHit = false;
				public bool IsBall = false;
				public int EnemySpeed = 0;
				public int EnemyMoveCounter = 0;
				public int Direction = 0;     
                public int EnemyMadCounter = 0;

                public ImageSource DefaultImage;
                public int XOffset = 3;
                public int YOffset = 3;

                /// <summary>
                /// The two sprite layers stay null until assigned, and CanSeeEnemy, CanSeeFriendly,
                /// both Reset methods and both Show methods dereference them, so each of those
                /// calls needs both layers set first or it throws a NullReferenceException.
                /// TileHitBox is a third view that none of these methods touch.
                /// </summary>
                public Controls.ImageEx TileEnemy1 = null;
                public Controls.ImageEx TileEnemy2 = null;
                public Controls.ImageEx TileHitBox = null;

                /// <summary>
                /// Shows or hides both layers together; the layer the eye actually sees is
                /// whichever one the last Show call left at opacity 1.
                /// </summary>
                public void CanSeeEnemy(bool val)
                {
                    TileEnemy1.IsVisible = val;
                    TileEnemy2.IsVisible = val;
                }
                /// <summary>
                /// Enemy and friendly sprites share the same two layers, so this toggles exactly
                /// what CanSeeEnemy toggles.
                /// </summary>
                public void CanSeeFriendly(bool val)
                {
                    TileEnemy1.IsVisible = val;
                    TileEnemy2.IsVisible = val;
                }

                /// <summary>
                /// Selects which layer receives the next frame, cycling 1, 2, 1, 2. It starts at 1
                /// and is stepped before use, so the first Show call of either kind writes to
                /// TileEnemy2 and the next one to TileEnemy1; ShowEnemyAnim and ShowFriendlyAnim
                /// share it, so mixing them continues one alternation.
                /// </summary>
                int m_ImgIndex = 1;

                /// <summary>
                /// Declaration order gives the int stored in EnemyAnimationIndex: Anim1 is 0, Anim2
                /// 1, Anim4 2, AnimMad1 3 and so on up to AnimHurt3 at 8, so reordering members
                /// changes the stored indexes. Anim4 is drawn with the mole_3 image.
                /// </summary>
                public enum EnemyAnim
                {
                    Anim1    ,
                    Anim2    ,
                    Anim4    ,
                    AnimMad1 ,
                    AnimMad2 ,
                    AnimMad3 ,
                    AnimHurt1,
                    AnimHurt2,
                    AnimHurt3,
                };

                /// <summary>
                /// Each holds the last requested animation of its kind as the enum's int, written
                /// at the start of the matching Show method, before the frame reaches the screen.
                /// </summary>
                public int EnemyAnimationIndex = 0;
                public int FriendlyAnimationIndex = 0;
                /// <summary>
                /// Double-buffered frame swap: the new image goes into the layer that is currently
                /// hidden, then after 100 ms that layer becomes opaque and the other transparent,
                /// so the previous frame stays on screen while the new source is applied. Being
                /// async void, it cannot be awaited by callers and can return before the swap
                /// happens.
                /// </summary>
                public async void ShowEnemyAnim(EnemyAnim src)
                {
                    // Steps the layer selector: 1 becomes 2 and stays, 2 becomes 3 and wraps to 1,
                    // so the value stays within 1..2.
                    m_ImgIndex++;
                    if(m_ImgIndex >= 3)
                    {
                        m_ImgIndex = 1;
                    }
                    // Set synchronously, so code reading EnemyAnimationIndex right after this call
                    // sees the new value even though the image change happens later on the UI
                    // thread.
                    EnemyAnimationIndex = (int)src;
                    // StartNew runs the outer lambda on a thread-pool thread that only posts the
                    // real work to the UI thread, so awaiting it waits for the posting, not for
                    // the frame change. m_ImgIndex is read when the posted lambda runs, so a
                    // second Show call made before then changes which layer this call writes.
                    await Task.Factory.StartNew(() =>
                    {
                        // Source and Opacity are UI properties, so they are set on the main thread
                        // through BeginInvokeOnMainThread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // Milliseconds between writing the hidden layer's Source and making
                            // that layer the visible one.
                            var waitTime = 100;

                            // Every case follows the same pattern and differs only in the image
                            // name. An EnemyAnim value with no case here leaves the layers
                            // unchanged while EnemyAnimationIndex is still updated.
                            switch (src)
                            {
                                case EnemyAnim.Anim1:
                                    {
                                        // With selector 1 the frame goes to TileEnemy1 and
                                        // TileEnemy1 becomes the visible layer; the else branch
                                        // mirrors this for TileEnemy2.
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_1, ImageHandler.ImageType.Graphics);
                                            // Under the 1, 2 alternation the previous call left
                                            // TileEnemy2 visible and TileEnemy1 hidden, so during
                                            // this delay the new frame is loading into a layer
                                            // nobody sees.
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            // Selector 2: the frame goes into TileEnemy2, which
                                            // the previous call left hidden, and after the delay
                                            // TileEnemy2 is shown and TileEnemy1 hidden.
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_1, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }

                                    }
                                    break;
                                // Anim2 uses mole_2, following the same two-layer pattern.
                                case EnemyAnim.Anim2:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_2, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_2, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                // Anim4 shows mole_3, so the enum name and the image number differ
                                // here.
                                case EnemyAnim.Anim4:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_3, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_3, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                // The mad frames use mole_mad_1 to mole_mad_3 in order.
                                case EnemyAnim.AnimMad1:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_mad_1, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_mad_1, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                case EnemyAnim.AnimMad2:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_mad_2, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_mad_2, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                case EnemyAnim.AnimMad3:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_mad_3, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_mad_3, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                // The hurt frames use mole_hurt_1 to mole_hurt_3 in order.
                                case EnemyAnim.AnimHurt1:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_1, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_1, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                case EnemyAnim.AnimHurt2:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_2, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_2, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                case EnemyAnim.AnimHurt3:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_3, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.mole_hurt_3, ImageHandler.ImageType.Graphics);
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                            }
                        });
                    });
                }

                /// <summary>
                /// Clears both layers; the next Show call fills only one of them, so the other
                /// stays empty until the call after it.
                /// </summary>
                public void ResetFriendlyAnims()
                {
                    TileEnemy1.Source = null;
                    TileEnemy2.Source = null;
                }

                /// <summary>
                /// Does the same as ResetFriendlyAnims, because both sprite kinds share the two
                /// layers.
                /// </summary>
                public void ResetEnemyAnims()
                {
                    TileEnemy1.Source = null;
                    TileEnemy2.Source = null;
                }

                /// <summary>
                /// Its int value goes into FriendlyAnimationIndex: Anim1 0, Anim2 1, Anim4 2, then
                /// AnimHurt1 3 to AnimHurt3 5. Unlike the enemy set there are no mad frames, and
                /// Anim4 maps to a bunny_4 image.
                /// </summary>
                public enum FriendlyAnim
                {
                    Anim1     ,
                    Anim2     ,
                    Anim4     ,
                    AnimHurt1 ,
                    AnimHurt2 ,
                    AnimHurt3 ,
                }

                /// <summary>
                /// Same double-buffered swap as ShowEnemyAnim, sharing its layer selector and 100
                /// ms delay, plus a colour choice per layer: a layer whose StyleId is "1" gets the
                /// brown image and any other StyleId gets the plain one. Each layer's own StyleId
                /// is checked, so both layers need the same StyleId for consecutive frames to keep
                /// one colour.
                /// </summary>
                public async void ShowFriendlyAnim(FriendlyAnim src)
                {
                    FriendlyAnimationIndex = (int)src;
                    m_ImgIndex++;
                    if (m_ImgIndex >= 3)
                    {
                        m_ImgIndex = 1;
                    }
                    await Task.Factory.StartNew(() =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            var waitTime = 100;

                            switch (src)
                            {
                                case FriendlyAnim.Anim1:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            // StyleId is compared as a string, so null or any text
                                            // other than "1" selects the plain bunny image.
                                            if(TileEnemy1.StyleId == "1")
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_1, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_1, ImageHandler.ImageType.Graphics);
                                            }
                                            // As in the enemy animation, the layer being written
                                            // stays hidden during this delay and is swapped in
                                            // afterwards.
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            // The else branch checks TileEnemy2's StyleId, not
                                            // TileEnemy1's, because TileEnemy2 is the layer
                                            // receiving this frame.
                                            if (TileEnemy2.StyleId == "1")
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_1, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_1, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }

                                    }
                                    break;
                                case FriendlyAnim.Anim2:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            if (TileEnemy1.StyleId == "1")
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_2, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_2, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            if (TileEnemy2.StyleId == "1")
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_2, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_2, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                // Anim4 uses bunny_4 and bunny_brown_4, matching the enum name,
                                // unlike the enemy case, which uses mole_3.
                                case FriendlyAnim.Anim4:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            if (TileEnemy1.StyleId == "1")
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_4, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_4, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            if (TileEnemy2.StyleId == "1")
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_4, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_4, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                // The hurt frames use the hurt_1 to hurt_3 images of the chosen
                                // colour.
                                case FriendlyAnim.AnimHurt1:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            if (TileEnemy1.StyleId == "1")
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_hurt_1, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_1, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            if (TileEnemy2.StyleId == "1")
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_hurt_1, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_1, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                case FriendlyAnim.AnimHurt2:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            if (TileEnemy1.StyleId == "1")
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_hurt_2, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_2, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            if (TileEnemy2.StyleId == "1")
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_hurt_2, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_2, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                                case FriendlyAnim.AnimHurt3:
                                    {
                                        if (m_ImgIndex == 1)
                                        {
                                            if (TileEnemy1.StyleId == "1")
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_hurt_3, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy1.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_3, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy1.Opacity = 1;
                                            TileEnemy2.Opacity = 0;
                                        }
                                        else
                                        {
                                            if (TileEnemy2.StyleId == "1")
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_brown_hurt_3, ImageHandler.ImageType.Graphics);
                                            }
                                            else
                                            {
                                                TileEnemy2.Source = ImageHandler.GetImage(ImageHandler.Images.bunny_hurt_3, ImageHandler.ImageType.Graphics);
                                            }
                                            await Task.Delay(waitTime);
                                            TileEnemy2.Opacity = 1;
                                            TileEnemy1.Opacity = 0;
                                        }
                                    }
                                    break;
                            }
                        });
                    });
                }
            }

            /// <summary>
            /// Coin image sources, null until the constructor loads them, kept here so the game can
            /// reuse them.
            /// </summary>
            public ImageSource CachedCoin1 = null;
            public ImageSource CachedCoin2 = null;

            /// <summary>
            /// Tile dimensions, zero until the caller sets them; TileSizeY allows a tile height
            /// that differs from TileSize.
            /// </summary>
            public double TileSize = 0;
			public double TileSizeY = 0;
            /// <summary>
            /// Board dimensions, zero until the caller sets them.
            /// </summary>
            public int BoardWidth = 0;
            public int BoardHeight = 0;
            /// <summary>
            /// Chosen once per MapData through Globals.RandomNumber with bounds 10 and 20, so each
            /// new map can start with a different value.
            /// </summary>
            public int Time = Globals.RandomNumber(10, 20);
            public int Max_X = 100;
            /// <summary>
            /// Recomputed on every read with integer division: 100 gives 50, and an odd value such
            /// as 101 also gives 50.
            /// </summary>
            public int Max_Y { get { return Max_X / 2; } }
            /// <summary>
            /// PlayerStartPosition divides Max_X by this value: 100 / 2 = 50. Setting it to 0 makes
            /// the getter throw DivideByZeroException, and a value larger than Max_X gives 0.
            /// </summary>
            public int StartPosDivider = 2;
            public int PlayerStartPosition
            {
                get { return Max_X / StartPosDivider; }
            }
            public int PlayerHeight = 8;
            public int PlayerWidth = 10;
            /// <summary>
            /// Starts true for each new MapData; nothing in this class clears it.
            /// </summary>
            public bool IsFirstStartup = true;
            public int ScoreSizeX = 3;
            public int ScoreSizeY = 15;
            public int TimerBkgSizeX = 10;
            public int TimerBkgSizeY = 5;
            public int ControllerSize = 7;

            /// <summary>
            /// Timer icon that the constructor places above LblScore in timeLayout.
            /// InputTransparent lets touches pass through to what lies beneath.
            /// </summary>
            public Image ImgTimer = new Image
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.timer, ImageHandler.ImageType.Graphics),
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
            };

            /// <summary>
            /// Horizontal HUD row that the constructor fills with the six score images followed by
            /// the timer column.
            /// </summary>
            public StackLayout TimeComponent = new StackLayout
            {
                Margin = new Thickness(5),
                Orientation = StackOrientation.Horizontal,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center
            };
            /// <summary>
            /// Private vertical stack holding the timer icon above the score text; other code can
            /// reach it only through TimeComponent.
            /// </summary>
            StackLayout timeLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
            };
            /// <summary>
            /// Countdown overlay. Its three rows and three columns are added by the constructor,
            /// and InputTransparent keeps it from catching touches while shown.
            /// </summary>
            public Grid StartingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                InputTransparent = true,
            };

            /// <summary>
            /// Countdown background, stretched with Aspect.Fill inside the centre cell.
            /// </summary>
            Image m_StartingBkg = new Image
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.gui_page, ImageHandler.ImageType.GUI),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                InputTransparent = true,
            };
            /// <summary>
            /// Countdown text; it starts as "3", and StartingTimer and StartingTimerBottom replace
            /// it.
            /// </summary>
            Label m_StartingLabel = new Label
            {
                FontSize = CFont.GetFontSize(CFont.F_Size.Title),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Text = "3",
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#41260e"),
                InputTransparent = true,
            };

            /// <summary>
            /// Shows or hides the overlay and sets its text after resizing the rows to 1:2:1, so
            /// the centre cell takes half the height: on 600 units the rows become 150, 300 and
            /// 150. Replacing rows by index needs the three rows the constructor adds; on a grid
            /// with fewer rows the indexer throws.
            /// </summary>
            public void StartingTimer(string text, bool isVisible)
            {
				StartingGrid.RowDefinitions [0] = new RowDefinition { Height = new GridLength (1, GridUnitType.Star) };
				StartingGrid.RowDefinitions [1] = new RowDefinition { Height = new GridLength (2, GridUnitType.Star) };
				StartingGrid.RowDefinitions [2] = new RowDefinition { Height = new GridLength (1, GridUnitType.Star) };
                StartingGrid.IsVisible = isVisible;
                m_StartingLabel.Text = text;
            }

			/// <summary>
			/// Same as StartingTimer but with rows 3.5:1:1, which moves the centre cell down and
			/// shrinks it: on 550 units the rows are 350, 100 and 100, so the countdown occupies
			/// the band from 350 to 450.
			/// </summary>
			public void StartingTimerBottom(string text, bool isVisible)
			{
				StartingGrid.RowDefinitions [0] = new RowDefinition { Height = new GridLength (3.5, GridUnitType.Star) };
				StartingGrid.RowDefinitions [1] = new RowDefinition { Height = new GridLength (1, GridUnitType.Star) };
				StartingGrid.RowDefinitions [2] = new RowDefinition { Height = new GridLength (1, GridUnitType.Star) };
				StartingGrid.IsVisible = isVisible;
				m_StartingLabel.Text = text;
			}

			/// <summary>
			/// The direction buttons align to the end of their cell and, unlike the HUD views, are
			/// not InputTransparent, so they receive touches.
			/// </summary>
			public Controls.ImageEx ControllerLeft = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_left, ImageHandler.ImageType.Controller),
		        HorizontalOptions = LayoutOptions.End,
		        VerticalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(5),
                BackgroundColor = Color.Transparent,
			};
			public Controls.ImageEx ControllerRight = new Controls.ImageEx {
                Source = ImageHandler.GetImage(ImageHandler.Images.btn_controller_yellow_right, ImageHandler.ImageType.Controller),
		        HorizontalOptions = LayoutOptions.End,
		        VerticalOptions = LayoutOptions.End,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(5),
                BackgroundColor = Color.Transparent,
			};
			/// <summary>
			/// ControllerShoot and ControllerJump start with the same controller_btn_click image
			/// and differ only in which field holds them.
			/// </summary>
			public Controls.ImageEx ControllerShoot = new Controls.ImageEx {
				Source = ImageHandler.GetImage(ImageHandler.Images.controller_btn_click, ImageHandler.ImageType.Controller),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
			};

			public Controls.ImageEx ControllerJump = new Controls.ImageEx {
				Source = ImageHandler.GetImage(ImageHandler.Images.controller_btn_click, ImageHandler.ImageType.Controller),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
			};

            /// <summary>
            /// No initialiser, so both stay null until the game assigns them.
            /// </summary>
            public Controls.ImageEx ControllerVsLeft;
            public Controls.ImageEx ControllerVsRight;

            /// <summary>
            /// One image source for each score state from 0 to 5, fetched when MapData is built,
            /// using the same image names as ImageScore0 to ImageScore5.
            /// </summary>
            public ImageSource CacheScore0 = ImageHandler.GetImage(ImageHandler.Images.score_0_5, ImageHandler.ImageType.Graphics);
            public ImageSource CacheScore1 = ImageHandler.GetImage(ImageHandler.Images.score_1_5, ImageHandler.ImageType.Graphics);
            public ImageSource CacheScore2 = ImageHandler.GetImage(ImageHandler.Images.score_2_5, ImageHandler.ImageType.Graphics);
            public ImageSource CacheScore3 = ImageHandler.GetImage(ImageHandler.Images.score_3_5, ImageHandler.ImageType.Graphics);
            public ImageSource CacheScore4 = ImageHandler.GetImage(ImageHandler.Images.score_4_5, ImageHandler.ImageType.Graphics);
            public ImageSource CacheScore5 = ImageHandler.GetImage(ImageHandler.Images.score_5_5, ImageHandler.ImageType.Graphics);

            /// <summary>
            /// Six score images added side by side, with only ImageScore0 visible at first; after
            /// UpdateScore exactly one of them is visible.
            /// </summary>
            public Controls.ImageEx ImageScore0 = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.score_0_5, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                InputTransparent = true,
            };
            public Controls.ImageEx ImageScore1 = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.score_1_5, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                InputTransparent = true,
            };
            public Controls.ImageEx ImageScore2 = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.score_2_5, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                InputTransparent = true,
            };
            public Controls.ImageEx ImageScore3 = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.score_3_5, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                InputTransparent = true,
            };
            public Controls.ImageEx ImageScore4 = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.score_4_5, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                InputTransparent = true,
            };
            public Controls.ImageEx ImageScore5 = new Controls.ImageEx
            {
                Source = ImageHandler.GetImage(ImageHandler.Images.score_5_5, ImageHandler.ImageType.Graphics),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.AspectFit,
                IsVisible = false,
                InputTransparent = true,
            };

            /// <summary>
            /// Score text with the Mega font size, empty at first, placed under the timer icon by
            /// the constructor.
            /// </summary>
            public Label LblScore = new Label
            {
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = CFont.GetFontSize(CFont.F_Size.Mega),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Text = "",
                InputTransparent = true,
            };

            /// <summary>
            /// End-of-game message with the text "You lost!", hidden until the caller makes it
            /// visible.
            /// </summary>
            public Label LblInfo = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = CFont.GetFontSize(CFont.F_Size.Title),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Text = "You lost!",
                IsVisible = false,
                InputTransparent = true,
            };

            /// <summary>
            /// Board tiles, empty until the caller fills it; each Tile holds its own sprite layers.
            /// </summary>
            public List<Tile> MapTiles = new List<Tile>();

            /// <summary>
            /// Starts at zero; MapData itself never advances it.
            /// </summary>
            public int ElapsedTime = 0;

            /// <summary>
            /// Field initialisers run before this body. The body loads the coin sources, nests
            /// timeLayout into TimeComponent and builds the overlay grid; StartingTimer and
            /// StartingTimerBottom depend on the rows added here.
            /// </summary>
            public MapData()
            {
                CachedCoin1 = ImageHandler.GetImage(ImageHandler.Images.coin, ImageHandler.ImageType.Graphics);
                CachedCoin2 = ImageHandler.GetImage(ImageHandler.Images.coin1, ImageHandler.ImageType.Graphics);

                if (ImgTimer == null ||
                    LblScore == null ||
                    ImageScore0 == null ||
                    ImageScore1 == null ||
                    ImageScore2 == null ||
                    ImageScore3 == null ||
                    ImageScore4 == null ||
                    ImageScore5 == null ||
                    timeLayout == null ||
                    m_StartingBkg == null ||
                    m_StartingLabel == null ||
                    StartingGrid == null ||
                    TimeComponent == null)
                {
                    Task.Delay(500);
                    Globals.Log("MapData() Something was null in constructor so waited 500ms.");
                }
                // Adding the icon first places it above the label in the vertical stack.
                timeLayout.Children.Add(ImgTimer);
                timeLayout.Children.Add(LblScore);
                // The score images are added 0 to 5 and the timer column last, so the timer sits
                // at the right end of the row.
                TimeComponent.Children.Add(ImageScore0);
                TimeComponent.Children.Add(ImageScore1);
                TimeComponent.Children.Add(ImageScore2);
                TimeComponent.Children.Add(ImageScore3);
                TimeComponent.Children.Add(ImageScore4);
                TimeComponent.Children.Add(ImageScore5);
                TimeComponent.Children.Add(timeLayout);

                // Three equal rows; StartingTimer and StartingTimerBottom later replace them by
                // index 0 to 2.
                StartingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                StartingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                StartingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // Columns split 1:3:1, so the centre column gets three fifths of the width: on 500
                // units the columns are 100, 300 and 100.
                StartingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                StartingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                StartingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Both go into column 1, row 1, the centre cell; the label is added second, so it
                // is drawn over the background.
                StartingGrid.Children.Add(m_StartingBkg, 1, 1);
                StartingGrid.Children.Add(m_StartingLabel, 1, 1);
            }

            /// <summary>
            /// Hides all six images, then shows the one matching hits. Values above 5 and negative
            /// values both reach default and show ImageScore5, so hits 7 and hits -1 each give the
            /// five image.
            /// </summary>
            public void UpdateScore(int hits)
            {
                ImageScore0.IsVisible = false;
                ImageScore1.IsVisible = false;
                ImageScore2.IsVisible = false;
                ImageScore3.IsVisible = false;
                ImageScore4.IsVisible = false;
                ImageScore5.IsVisible = false;

                switch (hits)
                {
                    case 5:
                        ImageScore5.IsVisible = true;
                        break;
                    case 4:
                        ImageScore4.IsVisible = true;
                        break;
                    case 3:
                        ImageScore3.IsVisible = true;
                        break;
                    case 2:
                        ImageScore2.IsVisible = true;
                        break;
                    case 1:
                        ImageScore1.IsVisible = true;
                        break;
                    case 0:
                        ImageScore0.IsVisible = true;
                        break;
                    default:
                        ImageScore5.IsVisible = true;
                        break;
                }
            }

            /// <summary>
            /// Shows the image for hits without hiding the others, so earlier images stay visible:
            /// calling with 2 and then 3 leaves ImageScore2 and ImageScore3 both visible.
            /// Out-of-range values show ImageScore5, as in UpdateScore.
            /// </summary>
            public void UpdateScoreSpecific(int hits)
            {
                switch (hits)
                {
                    case 5:
                        ImageScore5.IsVisible = true;
                        break;
                    case 4:
                        ImageScore4.IsVisible = true;

                        break;
                    case 3:
                        ImageScore3.IsVisible = true;

                        break;
                    case 2:
                        ImageScore2.IsVisible = true;
                        break;
                    case 1:
                        ImageScore1.IsVisible = true;
                        break;
                    case 0:
                        ImageScore0.IsVisible = true;
                        break;
                    default:
                        ImageScore5.IsVisible = true;
                        break;
                }
            }
        }
        /// <summary>
        /// Vertical movement state with explicit values 0 to 2, so the numbers stay fixed if
        /// members are reordered.
        /// </summary>
        public enum GravityType
        {
            None = 0,
            Falling = 1,
            Jumping = 2,
        }
        /// <summary>
        /// Horizontal movement state, also pinned to 0 to 2.
        /// </summary>
        public enum SideWaysType
        {
            None = 0,
            Left = 1,
            Right = 2,
        }

        /// <summary>
        /// None is 0 and the rest follow as 1 to 5 in declaration order, so inserting a member
        /// shifts the values of the members after it.
        /// </summary>
        public enum PlayerGFX
        {
            None    = 0,
            Standing    ,
            Walking     ,
            Walking2    ,
            Dead        ,
            Hit         ,
        }

        /// <summary>
        /// Picks the controller size from device kind and orientation: portrait (height greater
        /// than width) gives 4 on both phone and non-phone; landscape gives 6 on a phone and 7
        /// otherwise. Equal width and height count as landscape because the test is strict, and the
        /// starting 5 is overwritten on every path.
        /// </summary>
        public static int GetControllerSize(double width, double height)
        {
            int retSize = 5;

			if (Globals.IsPhone ()) {
				if (height > width)
					retSize = 4;
				else
					retSize = 6;
			} else {
                if (height > width)
                    retSize = 4;
                else
                    retSize = 7;
            }

            return retSize;
        }

		/// <summary>
		/// Takes Globals.GAME_WIDTH and GAME_HEIGHT truncated to int and caps the height at three
		/// quarters of the width: 1024 by 1000 becomes 1024 by 768, while 800 by 400 is unchanged
		/// since 400 is below 600.
		/// </summary>
		public static Tuple<int, int> GetGameScreenSize()
		{
            int width = (int)Globals.GAME_WIDTH;
			int height = (int)Globals.GAME_HEIGHT;

			double ratio = 0.75;
            // The product is computed as a double and truncated on assignment: width 1023 gives
            // 767.25, stored as 767.
            if (height > (width * ratio))
                height = (int)(width * ratio);

            if (height > (int)Globals.GAME_HEIGHT)
                height = (int)Globals.GAME_HEIGHT;

            return new Tuple<int, int>(width, height);
		}

		/// <summary>
		/// State of one player: movement enums, position, counters, score and one image view per
		/// pose. The five pose images start null and must be created, for instance with
		/// GetPlayerAnim, before PlayerAnim is called.
		/// </summary>
		public class GamePlayer
		{
			/// <summary>
			/// Both start at None, so no vertical or sideways movement is set on a new player.
			/// </summary>
			public GravityType Gravity = GravityType.None;
			public SideWaysType SideWays = SideWaysType.None;
			public Image PlayerStand = null;
			public Image PlayerWalk = null;
			public Image PlayerWalk2 = null;
            public Image PlayerDead = null;
            public Image PlayerHit = null;
			/// <summary>
			/// The Choper images and the cached choper and smoke sources start null, and PlayerAnim
			/// does not touch them.
			/// </summary>
			public Image Choper = null;
			public Image ChoperAnim= null;
			public Image ChoperSmoke= null;

			/// <summary>
			/// Position as integers, starting at 0,0.
			/// </summary>
			public int X = 0;
			public int Y = 0;

			public ImageSource CachedChoper1 = null;
			public ImageSource CachedChoper2 = null;
            public ImageSource CachedSmoke1 = null;
            public ImageSource CachedSmoke2 = null;
            public ImageSource CachedSmoke3 = null;

            /// <summary>
            /// Counters start at zero and IsStanding starts true for a new player.
            /// </summary>
            public int IsStandingCounter =0;
			public int JumpCounter = 0;

			public bool IsStanding = true;

            /// <summary>
            /// Starts at zero for each new GamePlayer.
            /// </summary>
            public int Score = 0;

			/// <summary>
			/// Shows one pose by setting its image's opacity to 1 and the other four to 0. None
			/// sets all five to 0, and a value outside the enum falls to default, which acts like
			/// Standing. Every case writes all five, so the result does not depend on the previous
			/// pose, and all five images must be non-null.
			/// </summary>
			public void PlayerAnim(PlayerGFX anim)
			{
				switch (anim)
				{
				case PlayerGFX.None:
                    PlayerDead.Opacity = 0;
					PlayerStand.Opacity = 0;
					PlayerWalk.Opacity = 0;
					PlayerWalk2.Opacity = 0;
                    PlayerHit.Opacity = 0;
					break;
                case PlayerGFX.Dead:
                    PlayerDead.Opacity = 1;
                    PlayerStand.Opacity = 0;
                    PlayerWalk.Opacity = 0;
                    PlayerWalk2.Opacity = 0;
                    PlayerHit.Opacity = 0;
                    break;
                case PlayerGFX.Hit:
                    PlayerHit.Opacity = 1;
                    PlayerStand.Opacity = 0;
                    PlayerWalk.Opacity = 0;
                    PlayerWalk2.Opacity = 0;
                    PlayerDead.Opacity = 0;
                    break;
                case PlayerGFX.Standing:
					PlayerStand.Opacity = 1;
					PlayerWalk.Opacity = 0;
					PlayerWalk2.Opacity = 0;
                    PlayerDead.Opacity = 0;
                    PlayerHit.Opacity = 0;
                    break;
				case PlayerGFX.Walking2:
					PlayerWalk2.Opacity = 1;
					PlayerStand.Opacity = 0;
					PlayerWalk.Opacity = 0;
                    PlayerDead.Opacity = 0;
                    PlayerHit.Opacity = 0;
                    break;
				case PlayerGFX.Walking:
					PlayerWalk.Opacity = 1;
					PlayerStand.Opacity = 0;
					PlayerWalk2.Opacity = 0;
                    PlayerDead.Opacity = 0;
                    PlayerHit.Opacity = 0;
                    break;
				default:
					PlayerStand.Opacity = 1;
					PlayerWalk.Opacity = 0;
					PlayerWalk2.Opacity = 0;
                    PlayerDead.Opacity = 0;
                    PlayerHit.Opacity = 0;
                    break;
				}
			}
		}

		/// <summary>
		/// Builds a new Image of the current player's avatar in the given pose. The image name is
		/// MinigameHandler.CurrentPlayer.AvatarIndex as text plus a suffix: with index 3, Standing
		/// gives "3_stand", Walking "3_walk1", Walking2 "3_walk2", Dead "3_die" and Hit "3_attack".
		/// Only Standing starts at opacity 1, so a set built from all poses first shows just the
		/// standing image.
		/// </summary>
		public static Image GetPlayerAnim(PlayerGFX anim)
		{
			Image imgRet = new Image
			{
				Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_stand", ImageHandler.ImageType.Avatars),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.Transparent,
				Aspect = Aspect.Fill,
				InputTransparent = true,
			};
			// Each case builds a new Image with the same alignment, Fill aspect, transparent
			// background and InputTransparent, so only the source and starting opacity differ
			// between poses.
			switch (anim)
			{
                // Dead, Hit, Walking and Walking2 start at opacity 0 and wait for PlayerAnim to
                // reveal them.
                case PlayerGFX.Dead:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_die", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 0,
                        InputTransparent = true,
                    };
                    break;
                // The Hit pose loads the "_attack" image.
                case PlayerGFX.Hit:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_attack", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 0,
                        InputTransparent = true,
                    };
                    break;
                // Standing is the only pose that sets Opacity to 1 explicitly.
                case PlayerGFX.Standing:
				imgRet = new Image
				{
					Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_stand", ImageHandler.ImageType.Avatars),
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					BackgroundColor = Color.Transparent,
					Aspect = Aspect.Fill,
                    Opacity = 1,
                    InputTransparent = true,
                };
				break;
			case PlayerGFX.Walking2:
				imgRet = new Image
				{
					Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_walk2", ImageHandler.ImageType.Avatars),
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					BackgroundColor = Color.Transparent,
					Aspect = Aspect.Fill,
					Opacity = 0,
                    InputTransparent = true,
                };
				break;
			case PlayerGFX.Walking:
				imgRet = new Image
				{
					Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_walk1", ImageHandler.ImageType.Avatars),
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					BackgroundColor = Color.Transparent,
					Aspect = Aspect.Fill,
					Opacity = 0,
                    InputTransparent = true,
                };
				break;
			// None and any unlisted value load "_stand" without setting Opacity, so they keep the
			// Xamarin.Forms default of 1 and are visible at once, unlike the hidden non-standing
			// poses.
			default:
				imgRet = new Image
				{
					Source = Classes.ImageHandler.GetImage(Classes.MinigameHandler.CurrentPlayer.AvatarIndex.ToString() + "_stand", ImageHandler.ImageType.Avatars),
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					BackgroundColor = Color.Transparent,
					Aspect = Aspect.Fill,
                    InputTransparent = true,
                };
				break;
			}
            return imgRet;
		}

        // getting vs opponent anim
        public static Image GetPlayerAnimOpponent(int avatarIndex, PlayerGFX anim)
        {
            // Built the same way as GetPlayerAnim, but the avatar index comes from the parameter
            // instead of the current player, so an opponent's poses can be built: index 7 with
            // Dead gives "7_die". The starting opacities match, with Standing the only pose made
            // opaque explicitly.
            Image imgRet = new Image
            {
                Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_stand", ImageHandler.ImageType.Avatars),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                Aspect = Aspect.Fill,
                InputTransparent = true,
            };
            // Each case replaces imgRet with a new Image whose name suffix and starting opacity
            // follow the same mapping as in GetPlayerAnim.
            switch (anim)
            {
                case PlayerGFX.Dead:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_die", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 0,
                        InputTransparent = true,
                    };
                    break;
                case PlayerGFX.Hit:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_attack", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 0,
                        InputTransparent = true,
                    };
                    break;
                case PlayerGFX.Standing:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_stand", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 1,
                        InputTransparent = true,
                    };
                    break;
                case PlayerGFX.Walking2:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_walk2", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 0,
                        InputTransparent = true,
                    };
                    break;
                case PlayerGFX.Walking:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_walk1", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        Opacity = 0,
                        InputTransparent = true,
                    };
                    break;
                // None and any value not listed reach default, which loads "_stand" and keeps the
                // default opacity of 1.
                default:
                    imgRet = new Image
                    {
                        Source = Classes.ImageHandler.GetImage(avatarIndex.ToString() + "_stand", ImageHandler.ImageType.Avatars),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Start,
                        BackgroundColor = Color.Transparent,
                        Aspect = Aspect.Fill,
                        InputTransparent = true,
                    };
                    break;
            }
            return imgRet;
        }
    }
}
