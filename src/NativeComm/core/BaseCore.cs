/*
 * Wraps a native-bridge singleton for a Unity game: it picks a platform at construction, then
 * routes store, games-services, alert and hardware calls to components fetched from that
 * singleton. initCore must finish before the cached store-API, TV/tablet and variant fields mean
 * anything, because it fills them through a chain of three asynchronous queries and only then
 * calls onCoreInited. Purchase and games-services events reach subclasses through protected
 * virtual hooks. The login callback and the show methods share the last login status and a pending
 * show request, so a leaderboard or achievements view asked for while logged out is shown again
 * once login succeeds.
 */
using System;
using System.Collections.Generic;
using NativeComm.components;
using NativeComm.components.store;
using NativeComm.storage;
using UnityEngine;

namespace NativeComm.core
{
    /// <summary>
    /// Abstract base that subclasses extend by overriding the onCoreInited, onInAppCallback and
    /// onGS* hooks; all native work goes through the component getters below.
    /// </summary>
    public abstract class BaseCore
    {
        /// <summary>
        /// Returned as the error string of getProductData and getProductsData callbacks, never
        /// thrown.
        /// </summary>
        private const string INAPP_ERROR_CONNECT = "Could not connect to server. Please try again later.";
        private const string INAPP_ERROR_NO_PRODUCTS = "Error retrieving products. Please try again later.";

        private NComm.Platform platform;

        private NComm nComm;

        /// <summary>
        /// Latest status from the initLogin callback; isLoggedInGameServices and every
        /// games-services method branch on it.
        /// </summary>
        private int lastLoginStatus;
        /// <summary>
        /// Leaderboard to show once login completes; non-null means a show is pending, which blocks
        /// further showScores and showAchievements calls.
        /// </summary>
        private string showLeaderboardId;
        private bool tryShowAchievements;
        private bool achievementsStatus;
        /// <summary>
        /// Makes initInAppCallback register the purchase listener at most once per instance.
        /// </summary>
        private bool hasInAppCallback;

        /// <summary>
        /// Store-API availability and the TV and tablet flags are written only inside initCore's
        /// callback chain and stay false until it reaches them.
        /// </summary>
        private bool isStoreAPIAv;
        private bool isTV;
        private bool isTablet;

        /// <summary>
        /// Compared against Misc.GooglePlayVariant values to choose the Android market type.
        /// </summary>
        private int storeVariant;
        private int gamesVariant;

        /// <summary>
        /// Maps the Unity runtime to an NComm platform, collapsing the three WSA architectures into
        /// WSA and every other runtime into Other; initInstance must run before getInstance so the
        /// singleton exists for the chosen platform.
        /// </summary>
        protected BaseCore()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    platform = NComm.Platform.iOS;
                    break;

                case RuntimePlatform.OSXPlayer:
                    platform = NComm.Platform.OSX;
                    break;

                case RuntimePlatform.Android:
                    platform = NComm.Platform.Android;
                    break;

                case RuntimePlatform.WSAPlayerX86:
                case RuntimePlatform.WSAPlayerX64:
                case RuntimePlatform.WSAPlayerARM:
                    platform = NComm.Platform.WSA;
                    break;

                default:
                    platform = NComm.Platform.Other;
                    break;
            }
            NComm.initInstance(platform);
            nComm = NComm.getInstance();
        }

        public void getPackageVersion(Action<string> cb)
        {
            getMisc().getPackageVersion(cb);
        }

        public bool isLoggedInGameServices()
        {
            return lastLoginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN;
        }

        protected int getGamesVariant()
        {
            return gamesVariant;
        }

        protected int getStoreVariant()
        {
            return storeVariant;
        }

        /// <summary>
        /// Opens the page in an embedded window and prefers an installed app.
        /// </summary>
        protected void openStorePage(string appSchema, string iOSid, string OSXId, string androidId, string wPFN, string wName, string wp8Id)
        {
            openStorePage(true, true, appSchema, iOSid, OSXId, androidId, wPFN, wName, wp8Id);
        }

        /// <summary>
        /// Builds a MarketInfo for the current platform and hands it to the store. OSX reuses the
        /// iOS app type with the OSX id, and WSA passes the schema, package family name, name and
        /// the wp8 id together. On Android an unrecognised store variant throws, unlike
        /// getMarketInfo, which falls back to Google Play; the Other platform also throws.
        /// </summary>
        protected void openStorePage(bool openInEmbeddedWindow, bool openAppIfInstalled, string appSchema, string iOSid, string OSXId, string androidId, string wPFN, string wName, string wp8Id)
        {
            MarketInfo marketInfo;

            switch (getPlatform())
            {
                case NComm.Platform.iOS:
                    marketInfo = new MarketInfo((int) Store.APP_TYPES.IOS, iOSid, appSchema);
                    break;

                case NComm.Platform.OSX:
                    marketInfo = new MarketInfo((int)Store.APP_TYPES.IOS, OSXId, appSchema);
                    break;

                case NComm.Platform.Android:
                    int atV;
                    switch (storeVariant)
                    {
                        case (int) Misc.GooglePlayVariant.GOOGLE_PLAY:
                            atV = (int) Store.APP_TYPES.GOOGLE_PLAY;
                            break;
                        case (int) Misc.GooglePlayVariant.YANDEX:
                            atV = (int) Store.APP_TYPES.GOOGLE_PLAY_YANDEX;
                            break;
                        case (int) Misc.GooglePlayVariant.SLIDEME:
                            atV = (int) Store.APP_TYPES.GOOGLE_PLAY_SLIDEME;
                            break;
                        default:
                            throw new Exception("Unknown store variant: " + storeVariant);
                    }

                    marketInfo = new MarketInfo(atV, androidId);
                    break;

                case NComm.Platform.WSA:
                    marketInfo = new MarketInfo((int) Store.APP_TYPES.WINDOWS10, appSchema, wPFN, wName, wp8Id);
                    break;

                default:
                    throw new Exception("Unhandled platform: " + getPlatform());
            }

            getStore().openStorePage(marketInfo, openInEmbeddedWindow, openAppIfInstalled);
        }

        public void showToast(string s)
        {
            getMisc().showToast(s);
        }

        public void setActivityCallback(Action<bool> cb)
        {
            getMisc().setActivityCB(cb);
        }

        public bool isStoreAPIAvailable()
        {
            return isStoreAPIAv;
        }

        public bool isPlatformTV()
        {
            return isTV;
        }

        public bool isPlatformTablet()
        {
            return isTablet;
        }

        /// <summary>
        /// True for OSX always, and for WSA only when the device is neither a phone nor touch
        /// capable; iOS, Android and Other return false.
        /// </summary>
        public bool isPlatformStandalone()
        {
            switch (getPlatform())
            {
                case NComm.Platform.OSX:
                    return true;

                case NComm.Platform.WSA:
                    if (!WSA.isRunningOnPhone() && !WSA.isTouchCapable())
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Runs three queries strictly in sequence, each started from the previous one's callback:
        /// store API availability, then TV/tablet hardware, then store and games variants.
        /// onCoreInited, and through it initCB, runs only after all three have answered, so code in
        /// initCB can rely on the cached fields.
        /// </summary>
        public void initCore(Action initCB)
        {
            getStore().getAPIAvailability(
                (storeApi) =>
                {
                    isStoreAPIAv = storeApi;

                    getMisc().getPlatformHardware((isPlatformTV, isPlatformTablet) =>
                    {
                        isTV = isPlatformTV;
                        isTablet = isPlatformTablet;

                        getMisc().getPlatformVariant((sv, gv) =>
                        {
                            storeVariant = sv;
                            gamesVariant = gv;

                            onCoreInited(initCB);
                        });
                    });
                }
            );
        }

        /// <summary>
        /// The base version invokes cb at once; an override that never calls cb or the base method
        /// leaves initCB unrun.
        /// </summary>
        protected virtual void onCoreInited(Action cb)
        {
            cb();
        }

        public NComm.Platform getPlatform()
        {
            return platform;
        }

        /// <summary>
        /// Each getter asks the singleton for a component by id on every call and casts it; a
        /// component of the wrong type makes the cast throw InvalidCastException.
        /// </summary>
        protected GameLib getGameLib()
        {
            return (GameLib) nComm.getComponent((int) NComm.AVAILABLE_COMPONENTS.NC_GAME_LIB);
        }

        protected Ads getAds()
        {
            return (Ads) nComm.getComponent((int)NComm.AVAILABLE_COMPONENTS.NC_ADS);
        }

        protected Store getStore()
        {
            return (Store) nComm.getComponent((int) NComm.AVAILABLE_COMPONENTS.NC_STORE);
        }

        protected Misc getMisc()
        {
            return (Misc) nComm.getComponent((int) NComm.AVAILABLE_COMPONENTS.NC_MISC);
        }

        protected Social getSocial()
        {
            return (Social) nComm.getComponent((int) NComm.AVAILABLE_COMPONENTS.NC_SOCIAL);
        }

        /// <summary>
        /// Creates a new EncryptedStorage on each call rather than caching one, always with false
        /// as the third argument.
        /// </summary>
        protected EncryptedStorage getEncryptedStorage(string name, string pass)
        {
            return new EncryptedStorage(name, pass, false);
        }

        /// <summary>
        /// Calls cb exactly once, with either a product or an error message. When the store is
        /// unavailable, the message depends on the platform. Otherwise the product is fetched: a
        /// null product gives the no-products message, the failure callback gives the connect
        /// message, and on success the request's userData is copied onto the product so the caller
        /// can identify it.
        /// </summary>
        protected void getProductData(StoreProductRequestInfo spri, Action<StoreProduct, string> cb)
        {
            getStore().getStoreAvailability(
                (status) =>
                {
                    if (status)
                    {
                        getStore().getProduct(spri, 
                            (product) =>
                            {
                                if (product != null)
                                {
                                    product.userData = spri.userData;

                                    cb(product, null);
                                }
                                else
                                {
                                    cb(null, INAPP_ERROR_NO_PRODUCTS);
                                }
                            }, 
                            () =>
                            {
                                cb(null, INAPP_ERROR_CONNECT);
                            }
                        );
                    }
                    else
                    {
                        cb(null, getInAppStoreAvailabilityError());
                    }
                }
            );
        }

        /// <summary>
        /// Same flow as getProductData for a batch of requests, returning products keyed by
        /// productId. A null or empty result counts as no products. Each returned product takes the
        /// userData of the request whose productId matches; if two requests share an id, the later
        /// one's userData wins. For example, a request for "a" with userData 1 and a returned
        /// product "a" ends up with userData 1 and key "a". Products with duplicate ids overwrite
        /// earlier dictionary entries.
        /// </summary>
        protected void getProductsData(StoreProductRequestInfo[] spri, Action<Dictionary<string, StoreProduct>, string> cb)
        {
            getStore().getStoreAvailability(
                (status) =>
                {
                    if (status)
                    {
                        getStore().getProducts(spri, 
                            (products) =>
                            {
                                if (products != null && products.Count > 0)
                                {
                                    var dictProducts = new Dictionary<string, StoreProduct>(products.Count);
                                    foreach (StoreProduct product in products)
                                    {
                                        foreach (var productInfo in spri)
                                        {
                                            if (productInfo.productId.Equals(product.productId))
                                            {
                                                product.userData = productInfo.userData;
                                            }
                                        }

                                        dictProducts[product.productId] = product;
                                    }

                                    cb(dictProducts, null);
                                }
                                else
                                {
                                    cb(null, INAPP_ERROR_NO_PRODUCTS);
                                }
                            }, 
                            () =>
                            {
                                cb(null, INAPP_ERROR_CONNECT);
                            }
                        );
                    }
                    else
                    {
                        cb(null, getInAppStoreAvailabilityError());
                    }
                }
            );
        }

        /// <summary>
        /// iOS and OSX users get a hint to re-enable purchases in Settings; other platforms get a
        /// short generic message.
        /// </summary>
        private string getInAppStoreAvailabilityError()
        {
            if (platform == NComm.Platform.iOS || platform == NComm.Platform.OSX)
            {
                return "In-App purchases have been disabled. They can be re-enabled from the Settings app.";
            }
            else
            {
                return "In-App purchases disabled.";
            }
        }

        public void buyProduct(StoreProduct product)
        {
            getStore().pay(product);
        }

        protected void restorePurchases(StoreProductRequestInfo[] spri)
        {
            getStore().restore(spri);
        }

        /// <summary>
        /// Registers one listener that turns store purchase states into onInAppCallback(success,
        /// productId, restored): PURCHASED gives (true, id, false), RESTORED gives (true, id, true)
        /// and USER_CANCELLED gives (false, id, false). Any other state produces no hook call.
        /// </summary>
        protected void initInAppCallback()
        {
            if (hasInAppCallback)
            {
                return;
            }
            hasInAppCallback = true;

            getStore().initListener(
                (st) =>
                {
                    switch (st.state)
                    {
                        case (int) Store.PURCHASE_STATE.PURCHASED:
                            onInAppCallback(true, st.productId, false);
                            break;

                        case (int) Store.PURCHASE_STATE.RESTORED:
                            onInAppCallback(true, st.productId, true);
                            break;

                        case (int) Store.PURCHASE_STATE.USER_CANCELLED:
                            onInAppCallback(false, st.productId, false);
                            break;
                    }

                    // Runs for every state, including those the switch ignores, so each
                    // transaction the listener receives is finished with the store.
                    getStore().finishTransaction(st);
                }
            );
        }

        protected virtual void onInAppCallback(bool status, string id, bool restored)
        {
        }

        /// <summary>
        /// Starts games-services login for the leaderboard service type and handles each login
        /// status it reports. On login it loads achievements if they are not yet loaded and replays
        /// any pending show request. On failure it reports the status or an error and cancels any
        /// pending show request with an error alert.
        /// </summary>
        protected void initGameServices()
        {
            getGameLib().initLogin(
                (gLib, loginStatus) =>
                {
                    lastLoginStatus = loginStatus;
                    if (loginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN)
                    {
                        // user logged in; load achevements
                        if (!achievementsStatus)
                        {
                            gLib.loadAchievements(
                                (status) =>
                                {
                                    achievementsStatus = status;

                                    onGSLoginStatus(true);
                                }
                            );
                        }

                        // user logged in; need to reshow UI
                        var showId = showLeaderboardId;
                        var tryShow = tryShowAchievements;
                        showLeaderboardId = null;
                        tryShowAchievements = false;

                        // A pending leaderboard takes precedence; the guards in the show methods
                        // normally keep both requests from being pending at once.
                        if (showId != null)
                        {
                            showScores(showId);
                        }
                        else if (tryShow)
                        {
                            showAchievements();
                        }

                        // Covers logins after achievements are already loaded, where the load
                        // branch above was skipped.
                        if (achievementsStatus)
                        {
                            onGSLoginStatus(true);
                        }
                    }
                    else
                    {
                        // NOT_LOGGED_IN reports a plain logged-out state; any other non-logged-in
                        // status is treated as an error.
                        if (loginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.NOT_LOGGED_IN)
                        {
                            onGSLoginStatus(false);
                        }
                        else
                        {
                            onGSLoginError();
                        }

                        // A show requested before this failed login cannot be completed, so it is
                        // dropped and the user is alerted.
                        if (showLeaderboardId != null || tryShowAchievements)
                        {
                            showLeaderboardId = null;
                            tryShowAchievements = false;

                            onGSShowError();
                        }
                    }
                },
                null,
                null,
                null,
                (int) GameLib.GAMES_SERVICES_TYPE.LEADERBOARD
            );
        }

        /// <summary>
        /// Shows achievements straight away when logged in. When the status is NOT_LOGGED_IN, it
        /// marks the request as pending and starts authentication, and the login callback in
        /// initGameServices shows them once login succeeds. Any other status shows the error alert.
        /// </summary>
        public void showAchievements()
        {
            // wait for any pending show action to finish first
            if (tryShowAchievements || showLeaderboardId != null)
            {
                return;
            }

            if (lastLoginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN)
            {
                getGameLib().showAchievements();
            }
            else if (lastLoginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.NOT_LOGGED_IN)
            {
                tryShowAchievements = true;
                getGameLib().authenticateUser();
            }
            else
            {
                onGSShowError();
            }
        }

        /// <summary>
        /// Works like showAchievements but keeps the leaderboard id as the pending request, so the
        /// same board is opened after login.
        /// </summary>
        protected void showScores(string lbId)
        {
            // wait for any pending show action to finish first
            if (tryShowAchievements || showLeaderboardId != null)
            {
                return;
            }

            if (lastLoginStatus == (int)NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN)
            {
                getGameLib().showScores(lbId);
            }
            else if (lastLoginStatus == (int)NComm.GAMES_SERVICES_LOGIN_STATUS.NOT_LOGGED_IN)
            {
                showLeaderboardId = lbId;
                getGameLib().authenticateUser();
            }
            else
            {
                onGSShowError();
            }
        }

        /// <summary>
        /// Starts authentication only from NOT_LOGGED_IN; logged-in and error statuses leave it as
        /// a no-op.
        /// </summary>
        protected void gamesServicesLogin()
        {
            if (lastLoginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.NOT_LOGGED_IN)
            {
                getGameLib().authenticateUser();
            }
        }

        protected void gamesServicesLogout()
        {
            if (isLoggedInGameServices())
            {
                getGameLib().logoutUser();
            }
        }

        /// <summary>
        /// A score submitted while not logged in is dropped, not queued.
        /// </summary>
        protected void submitScore(string leaderboardId, int score)
        {
            if (lastLoginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN)
            {
                getGameLib().setScore(leaderboardId, score);
            }
        }

        /// <summary>
        /// Returns whether the report was sent; cb can only be invoked when this returns true.
        /// </summary>
        protected bool reportAchievement(string achievementId, int progress, Action<bool> cb)
        {
            if (lastLoginStatus == (int) NComm.GAMES_SERVICES_LOGIN_STATUS.LOGGED_IN)
            {
                getGameLib().reportAchievement(achievementId, progress, cb);
                return true;
            }

            return false;
        }

        protected virtual void onGSLoginStatus(bool status)
        {
        }

        protected virtual void onGSLoginError()
        {
        }

        /// <summary>
        /// The default shows a platform-specific alert with only an OK button and ignores the
        /// result; subclasses may override it to show their own message.
        /// </summary>
        protected virtual void onGSShowError()
        {
            string title, message;
            if (platform == NComm.Platform.iOS || platform == NComm.Platform.OSX)
            {
                title = "GameCenter disabled";
                message = "Please open the GameCenter app and login manually.";
            }
            else
            {
                title = "Connection error";
                message = "Could not connect to game services";
            }

            showAlert(title, message, "OK", null, (ok) => { });
        }

        public void showAlert(string title, string msg, string okBut, string cancelBut, Action<bool> cb)
        {
            getMisc().showAlert(title, msg, okBut, cancelBut, cb);
        }

        /// <summary>
        /// Unlike openStorePage, an unrecognised Android store variant falls back to Google Play,
        /// WSA uses the w10 id alone, and the Other platform returns null instead of throwing, so
        /// callers must handle null.
        /// </summary>
        protected MarketInfo getMarketInfo(string iOSId, string OSXId, string androidId, string w10)
        {
            switch (platform)
            {
                case NComm.Platform.iOS:
                    return new MarketInfo((int) Store.APP_TYPES.IOS, iOSId);

                case NComm.Platform.OSX:
                    return new MarketInfo((int) Store.APP_TYPES.IOS, OSXId);

                case NComm.Platform.Android:
                    int atV;
                    switch (storeVariant)
                    {
                        case (int) Misc.GooglePlayVariant.YANDEX:
                            atV = (int) Store.APP_TYPES.GOOGLE_PLAY_YANDEX;
                            break;
                        case (int) Misc.GooglePlayVariant.SLIDEME:
                            atV = (int) Store.APP_TYPES.GOOGLE_PLAY_SLIDEME;
                            break;
                        default:
                            atV = (int) Store.APP_TYPES.GOOGLE_PLAY;
                            break;
                    }

                    return new MarketInfo(atV, androidId);

                case NComm.Platform.WSA:
                    return new MarketInfo((int) Store.APP_TYPES.WINDOWS10, w10);
            }

            return null;
        }
    }
}
