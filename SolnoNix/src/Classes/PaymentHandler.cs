/*
 * Runs in-app purchases of minigames and restores earlier ones, then records each unlock both in
 * Application.Current.Properties and in MinigameHandler.GameStatuses. GetProductID turns a
 * GameIndexForPayment value into the store product id for the current platform. HandlePayment
 * connects to billing, buys that product and disconnects in its finally block, and only after that
 * unlocks the game; for AllMinigames it calls UnlockInAppAllMinigames instead. Restore maps each
 * owned product id back to a game index and tile and applies the same unlock. Property keys have
 * the form "Purchased|<tile>", and both public flows call SavePropertiesAsync after changing them.
 */
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolnoNix.Classes
{
    //Platform Specific apple and goggle
    public class PaymentHandler
    {
        /// <summary>
        /// The platform is checked first, then the index. iOS and macOS share one set of ids, and
        /// Android uses lower-case ids. An index with no matching case leaves id empty, which
        /// HandlePayment then rejects. Any other platform returns "platform", which
        /// ShareHandler.HandleUnlocking tests for before buying.
        /// </summary>
        public static string GetProductID(int index)
        {
            string id = "";
            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "macOS")
            {
                switch(index)
                {
                    case (int)GameIndexForPayment.AllMinigames: id = "AllMinigamesOS"; break;
                    case (int)GameIndexForPayment.Spaceship: id = "SpaceShipMinigame"; break;
                    case (int)GameIndexForPayment.Chest: id = "Chest"; break;
                    case (int)GameIndexForPayment.Chance: id = "Chance"; break;
                    case (int)GameIndexForPayment.Jump: id = "jump"; break;
                    case (int)GameIndexForPayment.Pong: id = "Pong"; break;
                    case (int)GameIndexForPayment.Runner: id = "Runner"; break;
                    case (int)GameIndexForPayment.Moles: id = "Moles"; break;
                    case (int)GameIndexForPayment.Math: id = "Math"; break;
                    case (int)GameIndexForPayment.Fortune: id = "Fortune"; break;
                    case (int)GameIndexForPayment.SlingShot: id = "Slingshot"; break;
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                switch (index)
                {
                    case (int)GameIndexForPayment.AllMinigames: id = "allminigames"; break;
                    case (int)GameIndexForPayment.Spaceship: id = "spaceships"; break;
                    case (int)GameIndexForPayment.Chest: id = "chest"; break;
                    case (int)GameIndexForPayment.Chance: id = "chance"; break;
                    case (int)GameIndexForPayment.Jump: id = "jump"; break;
                    case (int)GameIndexForPayment.Pong: id = "pong"; break;
                    case (int)GameIndexForPayment.Runner: id = "runner"; break;
                    case (int)GameIndexForPayment.Moles: id = "moles"; break;
                    case (int)GameIndexForPayment.Math: id = "math"; break;
                    case (int)GameIndexForPayment.Fortune: id = "fortune"; break;
                    case (int)GameIndexForPayment.SlingShot: id = "slingshot"; break;
                }
            }
            else
                id = "platform";
            return id;
        }
        /// <summary>
        /// Starts handling the payment processing and verifying
        /// </summary>
        /// <param name="productId">Product id handed in from store</param>
        /// <returns></returns>
        public static async Task<PaymentResult> HandlePayment(string productId, bool playSound, int index, Page _this)
        {
            // This is set only after a non-null purchase, and it decides whether the unlock step
            // runs once billing is disconnected. Example: a purchase exception leaves it false, so
            // control falls through to the final Failed return.
            bool isSuccess = false;
            try
            {
                if (string.IsNullOrWhiteSpace(productId))
                {
                    // Alerts are queued on the UI thread and not awaited, so the method returns
                    // its result before the user dismisses the dialog.
                    Device.BeginInvokeOnMainThread(() => {
                        _this.DisplayAlert("Unlock Minigame", "Purchase failed, unable to find product ID!", "Okay");
                    });
                    return PaymentResult.Failed;
                }

                var connected = await CrossInAppBilling.Current.ConnectAsync();
                try
                {
                    // Analytics logging is wrapped so that its failure cannot stop the purchase.
                    Sound.LogCustomEvent(Sound.CustomAppEvent.AddToCart);
                }
                catch { }
                if (!connected)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        _this.DisplayAlert("Unlock Minigame", "Purchase failed, Couldn't connect to billing!", "Okay");
                    });
                    return PaymentResult.Failed;
                }
                 // The payload string is passed unchanged to the billing plugin, and the product
                 // is bought as a non-subscription in-app item.
                 var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, "apppayload");

                 //Possibility that a null came through. 
                 if(purchase == null)
                 {
                    //did not buy
                    Device.BeginInvokeOnMainThread(() => {
                        _this.DisplayAlert("Unlock Minigame", "Purchase failed, you have not been charged!", "Okay");
                    });
                    return PaymentResult.Failed;
                 }
                 else
                 {
                    //purchased!
                    var id = purchase.Id;
                    var token = purchase.PurchaseToken;
                    var state = purchase.State;

                    // Any non-null result counts as success. The unlock itself waits until after
                    // the finally block has disconnected billing.
                    isSuccess = true;

                    try
                    {
                        // Purchase logging through the native service runs on Android only, and
                        // its errors are ignored.
                        if (Globals.IsAndroid())
                            Sound.LogPurchase();
                    }
                    catch { }
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                string message = String.Empty;

                // Four errors get friendly text. Any other PurchaseError falls back to its enum
                // name in the check below.
                switch (purchaseEx.PurchaseError)
                {
                    case PurchaseError.AppStoreUnavailable:
                        //Network down or Play Store is down
                        message = "Currently the app store seems to be unavailble. Try again later.";
                        break;
                    case PurchaseError.BillingUnavailable:
                        //This message may vary per platform, please handle accordingly
                        message = "Billing seems to be unavailable, please try again later.";
                        break;
                    case PurchaseError.PaymentInvalid:
                        message = "Payment seems to be invalid, please try again.";
                        break;
                    case PurchaseError.PaymentNotAllowed:
                        message = "Payment does not seem to be enabled/allowed, please try again.";
                        break;
                }

                if (String.IsNullOrWhiteSpace(message))
                    message = purchaseEx.PurchaseError.ToString();

                Device.BeginInvokeOnMainThread(() => {
                    // Example: a cancelled purchase gives PurchaseError.UserCancelled, so the
                    // message is "UserCancelled", which lowercases to "usercancelled". No alert is
                    // shown and, below, nothing is logged.
                    if(message.ToLower() != "usercancelled")
                        _this.DisplayAlert("Unlock Minigame", "Purchase failed, try restarting the app. " + message, "Okay");
                });
                // This handler does not return, so after the finally block isSuccess is still
                // false and the method ends with Failed.
                if(message.ToLower() != "usercancelled")
                    Globals.LogPayment("HandlePayment() BillApp: " + message + " ex: " + purchaseEx.ToString());
            }
            catch (Exception ex)
            {
                // Any other exception is logged and ends the call with Failed. The finally block
                // still disconnects before the result reaches the caller.
                Globals.LogPayment("HandlePayment() InApp ex: " + ex.ToString());
                Device.BeginInvokeOnMainThread(() => {
                    _this.DisplayAlert("Unlock Minigame", "Something bad has occurred, you have not been charged!", "Okay");
                });
                return PaymentResult.Failed;

            }
            finally
            {
                //Disconnect, it is okay if we never connected
                try
                {
                    // This runs on every exit path, including the early returns above, and any
                    // error from disconnecting is swallowed.
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
                catch { }
            }
            if (isSuccess)
            {
                try
                {
                    // AllMinigames is -1 and cannot index GameStatuses, so it takes its own path,
                    // which also plays its own sound.
                    if(index == (int)GameIndexForPayment.AllMinigames)
                    {
                        UnlockInAppAllMinigames();
                        
                    }
                    else
                    {
                        // GameIndexForPayment values are one-based positions in GameStatuses.
                        // Example: Runner is 9, so GameStatuses[8] is updated, the same slot
                        // UnlockInAppAllMinigames uses for Runner. The key is built from that
                        // slot's TileType.
                        Application.Current.Properties["Purchased|" + MinigameHandler.GameStatuses[index - 1].TileType] = true;
                        MinigameHandler.GameStatuses[index - 1].Purchased = true;
                        MinigameHandler.GameStatuses[index - 1].Enabled = true;//Unlock it 
                        if (playSound)
                            Sound.PlaySound(Sound.SoundsMP3.won);
                    }
                    // Writes the changed Properties to storage right away.
                    await Application.Current.SavePropertiesAsync();
                    return PaymentResult.Success;
                }
                catch (Exception ex) { Globals.LogPayment("HandlePayment() " + index + " Purchased Ex: "+ ex.ToString()); }
            }
            
            // Reached when the purchase failed or was cancelled, or when unlocking threw after a
            // successful purchase; in that last case the exception is only logged.
            return PaymentResult.Failed;
        }

        /// <summary>
        /// Handles restoring purchased through Billing
        /// </summary>
        /// <returns></returns>
        public static async Task<string> Restore()
        {
            // Returns either "success" or a message fit for display, and never throws. Billing
            // errors and other exceptions are logged and turned into messages, and the finally
            // block disconnects on every path.
            try
            {
                var connected = await CrossInAppBilling.Current.ConnectAsync();

                if (!connected)
                    return "Failed to connect to server!";

                //check purchases
                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);

                //possibility that none exist or couldn't connect
                if (purchases?.Any() ?? false) //exsist
                {
                    // Reached only when the list is non-null and non-empty. found turns true once
                    // a single-game purchase is unlocked, and it decides whether the won sound
                    // plays.
                    bool found = false;
                    foreach (var p in purchases)
                    {
                        // Purchases in any other state are skipped.
                        if (p.State == PurchaseState.Purchased || p.State == PurchaseState.Restored)
                        {
                            int index = -1;
                            Map.ETileType tile = Map.ETileType.None;
                            // Each game accepts both its iOS/macOS id and its Android id from
                            // GetProductID, plus extra spellings such as "Jump" and "SlingShot".
                            // An unknown id keeps index at -1 and is ignored.
                            switch (p.ProductId)
                            {
                                case "spaceships":
                                case "SpaceShipMinigame": index = (int)GameIndexForPayment.Spaceship; tile = Map.ETileType.Arrows; break;
                                case "Chance":
                                case "chance": index = (int)GameIndexForPayment.Chance; tile = Map.ETileType.DrawCard; break;
                                case "Chest":
                                case "chest": index = (int)GameIndexForPayment.Chest; tile = Map.ETileType.Chest; break;
                                case "pong":
                                case "Pong": index = (int)GameIndexForPayment.Pong; tile = Map.ETileType.Pong; break;
                                case "runner":
                                case "Runner": index = (int)GameIndexForPayment.Runner; tile = Map.ETileType.Runner; break;
                                case "moles":
                                case "Moles": index = (int)GameIndexForPayment.Moles; tile = Map.ETileType.Moles; break;
                                case "math":
                                case "Math": index = (int)GameIndexForPayment.Math; tile = Map.ETileType.Math; break;
                                case "jump":
                                case "Jump": index = (int)GameIndexForPayment.Jump; tile = Map.ETileType.JumpAcross; break;
                                case "fortune":
                                case "Fortune": index = (int)GameIndexForPayment.Fortune; tile = Map.ETileType.Fortune; break;
                                case "slingshot":
                                case "Slingshot":
                                case "SlingShot": index = (int)GameIndexForPayment.SlingShot; tile = Map.ETileType.SlingShot; break;
                                case "AllMinigamesOS":
                                case "allminigames":
                                    // The all-minigames product returns at once, so any purchases
                                    // after it in the list are not processed. If the unlock
                                    // throws, the break leaves index at -1 and the loop moves on.
                                    try
                                    {
                                        bool result = UnlockInAppAllMinigames();
                                        await Application.Current.SavePropertiesAsync();
                                        if (result)
                                            return "success";
                                        else
                                            return "Failed to unlock all minigames.";
                                    }
                                    catch (Exception exM) { Globals.LogPayment("Restore() exM: " + exM); }
                                    break;
                            }
                            if(index != -1)
                            {
                                // Uses the same key scheme and one-based index as HandlePayment,
                                // so a restored game matches a bought one; concatenating the enum
                                // yields the tile name. Properties are saved once for each matched
                                // purchase.
                                Application.Current.Properties["Purchased|" + tile] = true;
                                MinigameHandler.GameStatuses[index - 1].Purchased = true;
                                MinigameHandler.GameStatuses[index - 1].Enabled = true;
                                await Application.Current.SavePropertiesAsync();
                                found = true;
                            }
                        }
                    }
                    if (found)
                        Sound.PlaySound(Sound.SoundsMP3.won);
                    // Also returned when no purchase matched or every purchase was in another
                    // state.
                    return "success";
                }
                else //not exists
                {
                    return "There are no registered transactions to restore!";
                }
            }
            catch (InAppBillingPurchaseException purchaseEx)
            {
                Globals.LogPayment("Restore() Ex: " + purchaseEx);
                return "Failed to restore purchases with billing problem!";

            }
            catch (Exception ex)
            {
                Globals.LogPayment("Restore() ex: " + ex.ToString());
                return "Failed to restore purchases!";
            }
            finally
            {
                //Disconnect, it is okay if we never connected
                try
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
                catch { }
            }
        }
        /// <summary>
        /// Marks each minigame sold here as purchased. Each block writes a "Purchased|&lt;tile&gt;"
        /// key and updates the GameStatuses slot at that game's GameIndexForPayment minus one; for
        /// example Fortune 15 goes to slot 14 and Timing 19 to slot 18. It also sets the
        /// "Purchased|ALL" flag that ShareHandler.AskToUnlockAll checks. It does not save, so both
        /// callers run SavePropertiesAsync afterwards. It returns false if any step throws, and
        /// changes made before that point stay in place.
        /// </summary>
        private static bool UnlockInAppAllMinigames()
        {
            try
            {
                //unlock all
                Application.Current.Properties["Purchased|" + Map.ETileType.Arrows.ToString()] = true;
                MinigameHandler.GameStatuses[0].Purchased = true;
                MinigameHandler.GameStatuses[0].Enabled = true;//Unlock it

                Application.Current.Properties["Purchased|" + Map.ETileType.DrawCard.ToString()] = true;
                MinigameHandler.GameStatuses[2].Purchased = true;
                MinigameHandler.GameStatuses[2].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.Runner.ToString()] = true;
                MinigameHandler.GameStatuses[8].Purchased = true;
                MinigameHandler.GameStatuses[8].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.Moles.ToString()] = true;
                Application.Current.Properties["Enabled|" + Map.ETileType.Moles.ToString()] = false;
                MinigameHandler.GameStatuses[11].Purchased = true;
                MinigameHandler.GameStatuses[11].Enabled = false;

                Application.Current.Properties["Purchased|" + Map.ETileType.Math.ToString()] = true;
                MinigameHandler.GameStatuses[12].Purchased = true;
                MinigameHandler.GameStatuses[12].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.JumpAcross.ToString()] = true;
                MinigameHandler.GameStatuses[5].Purchased = true;
                MinigameHandler.GameStatuses[5].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.Fortune.ToString()] = true;
                MinigameHandler.GameStatuses[14].Purchased = true;
                MinigameHandler.GameStatuses[14].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.Chest.ToString()] = true;
                MinigameHandler.GameStatuses[1].Purchased = true;
                MinigameHandler.GameStatuses[1].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.Pong.ToString()] = true;
                MinigameHandler.GameStatuses[7].Purchased = true;
                MinigameHandler.GameStatuses[7].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.SlingShot.ToString()] = true;
                MinigameHandler.GameStatuses[17].Purchased = true;
                MinigameHandler.GameStatuses[17].Enabled = true;

                Application.Current.Properties["Purchased|" + Map.ETileType.Timing.ToString()] = true;
                MinigameHandler.GameStatuses[18].Purchased = true;
                MinigameHandler.GameStatuses[18].Enabled = true;

                //fake id marking they bought all minigames.
                Application.Current.Properties["Purchased|ALL"] = true;

                Sound.PlaySound(Sound.SoundsMP3.won);
                return true;
            }
            catch (Exception ex)
            {
                Globals.LogPayment("UnlockAllMinigames() ex: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// The outcome of HandlePayment; cancellation and every error map to Failed.
        /// </summary>
        public enum PaymentResult
            {
                Success,
                Failed
            };
        /// <summary>
        /// One-based positions in MinigameHandler.GameStatuses, except AllMinigames, which is a
        /// marker handled by UnlockInAppAllMinigames rather than an array position.
        /// </summary>
        public enum GameIndexForPayment
        {
            AllMinigames = -1,
            Spaceship = 1,
            Chest = 2,
            Chance = 3,
            Jump = 6,
            Pong = 8,
            Runner = 9,
            Moles = 12,
            Math = 13,
            Fortune = 15,
            SlingShot = 18,
            Timing = 19
        };
    }

}
