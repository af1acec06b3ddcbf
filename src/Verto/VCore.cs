/*
 * Runs the game's meta layer as one lazily created instance: stars as a currency, skins bought
 * with stars, score and best score, save-me continues, gift stars, interstitial ads, in-app
 * purchases and game-services leaderboards and achievements. All persistent values live in one
 * encrypted storage. Most changes are staged with set and written by a single commit at the end of
 * each public operation. A game run moves through onGameStart or onGameStartFromSaveMe, then
 * incrementScore and incrementStars, then onGamePaused or onGameOver; each of these throws if
 * called out of order. The interstitial callback registered in the constructor, together with
 * onGameOverScreenVisible, decides when the game-over screen is shown and when gift stars are
 * rolled.
 */
namespace Verto {
    using NativeComm;
    using NativeComm.components;
    using NativeComm.components.gamelib;
    using NativeComm.components.store;
    using NativeComm.core;
    using NativeComm.rand;
    using NativeComm.storage;
    using System;
    using System.Collections.Generic;

    public class VCore : BaseCore {
        private static VCore instance;
        /// <summary>
        /// Creates the instance on first call and hands back the same one afterwards; the
        /// constructor is private, so this is the only way to obtain a VCore.
        /// </summary>
        public static VCore get() {
            if (instance == null) {
                instance = new VCore();
            }
            return instance;
        }
        public const string INAPP_NO_ADS = "com.gallenia.verto.noads";
        /// <summary>
        /// The star product ids are built from inappBase, which is assigned in the constructor, so
        /// they depend on the platform the instance was created on.
        /// </summary>
        public static string INAPP_STARS_200 {
            get {
                return inappBase + "200";
            }
        }
        public static string INAPP_STARS_700 {
            get {
                return inappBase + "700";
            }
        }
        public static string INAPP_STARS_1600 {
            get {
                return inappBase + "1600";
            }
        }
        public static string INAPP_STARS_3000 {
            get {
                return inappBase + "3000";
            }
        }
        private const string PREF_STARS = "stars";
        private const string PREF_ADS = "ads";
        private const string PREF_G_STATE = "gstate";
        private const string PREF_G_STATE_DIED = "gsdied";
        private const string PREF_G_SCORE = "gssc";
        private const string PREF_G_SAVEME = "gssvme";
        private const string PREF_BEST_SCORE = "bscore";
        private const string PREF_G_BEST_SCORE_REPORTED = "gsbscrep";
        private const string PREF_G_DO_NOT_REPORT_BEST_SCORE = "gsdnrbs";
        private const string PREF_G_GAMES_COUNT = "gsgamesc";
        private const string PREF_G_GIFT_STARS = "gsgiftstars";
        private const string PREF_G_GIFT_GAMES_COUNT = "gsgiftgc";
        private const string PREF_PRIME_GIFT = "prgift";
        private const string PREF_INITIAL_LOGIN = "inilog";
        private const string PREF_CURRENT_SKIN = "cskin";
        private const string PREF_SKIN_BUY_BASE = "skinbbase";
        private const string DEFAULT_SKIN = "default";
        /// <summary>
        /// Receives game events from this class and decides achievement progress; several of its
        /// methods return a flag that tells this class whether to commit storage or to grant stars.
        /// </summary>
        private AchievementsManager achievementsManager;
        private Action<bool, string> inAppCB;
        private Storage storage;
        private Action<int> starsUpdatedCB;
        private Action<int, int, bool> scoreUpdatedCB;
        private bool hasAds;
        private int currentScore;
        private int saveMeCount;
        private int bestScore;
        private bool bestScoreReported;
        private bool doNotReportBestScore;
        private bool gameStarted;
        private int gamesCount;
        private int giftStars;
        private MersenneTwister rand;
        /// <summary>
        /// Counts games since the last interstitial was shown; runInterstitialsLogic reads it to
        /// decide whether to preload an ad.
        /// </summary>
        private int adsGamesCount;
        /// <summary>
        /// Counts finished user games since the last gift; runGiftLogic grants a gift once it
        /// passes 15, or by chance from 12 to 15.
        /// </summary>
        private int giftGamesCount;
        /// <summary>
        /// Set by onGameOver for a user game over and cleared by onGameOverScreenVisible, so the ad
        /// and gift logic runs only once per such game over.
        /// </summary>
        private bool hasUserGameOver;
        /// <summary>
        /// Holds the game-over screen callback while an interstitial is on screen; the ad callback
        /// runs it and then clears it.
        /// </summary>
        private Action adFinishedShowScreen;
        private Storage publicStorage;
        /// <summary>
        /// True while a run is suspended; onGameStart then resumes the run instead of resetting the
        /// score and counters.
        /// </summary>
        private bool gamePaused;
        /// <summary>
        /// Set once a run begins through a save-me and cleared by the next onGameStart; while set,
        /// runGiftLogic skips the high-score gift.
        /// </summary>
        private bool gameStartedFromSaveMe;
        private static string inappBase;
        private static StoreProductRequestInfo[] consumables;
        private Action<bool> gamesLoginStatusCB;
        private bool inMultiplayer;

        private VCore() {
            if (base.getPlatform() == NComm.Platform.WSA) {
                inappBase = "com.gallenia.vertox.stars_";
            }
            else {
                inappBase = "com.gallenia.verto.stars_";
            }
            // The last argument is the star amount credited on purchase, later read back as
            // userData.
            consumables = new StoreProductRequestInfo[] { new StoreProductRequestInfo(2, INAPP_STARS_200, 200), new StoreProductRequestInfo(2, INAPP_STARS_700, 700), new StoreProductRequestInfo(2, INAPP_STARS_1600, 1600), new StoreProductRequestInfo(2, INAPP_STARS_3000, 3000) };
            // iOS and WSA use a different achievements data set from every other platform.
            AchievementsDataBase achievementsData = (base.getPlatform() == NComm.Platform.iOS) || (base.getPlatform() == NComm.Platform.WSA) ? new AchievementsDataiOS() : new AchievementsDataBase();
            // Kept apart from the encrypted storage and handed to callers through
            // getPublicStorage.
            this.publicStorage = new Storage("pstor");
            this.rand = new MersenneTwister();
            this.storage = base.getEncryptedStorage("privateds", "STORAGE_ENCRYPTION_KEY");
            // The best score is loaded once here and then kept in memory; saveBestScore writes it
            // back only when it exceeds the stored value.
            this.bestScore = this.storage.get(PREF_BEST_SCORE, 0);
            // Ads default to on except on WSA; a stored
            // "ads" value overrides the default.
            bool defaultAds = true;
            if (base.getPlatform() == NComm.Platform.WSA) {
                defaultAds = false;
            }
            this.hasAds = this.storage.get(PREF_ADS, defaultAds);
            this.achievementsManager = new AchievementsManager(this, achievementsData, this.storage);
            // The interstitial callback is registered only when ads are on at construction. A
            // false status runs the gift logic and then the game-over screen that
            // onGameOverScreenVisible put off.
            if (this.hasAds) {
                base.getAds().setIntAdShowCB(delegate (bool status) {
                    if (!status) {
                        this.runGiftLogic();
                        this.adFinishedShowScreen();
                        this.adFinishedShowScreen = null;
                    }
                });
            }
        }

        /// <summary>
        /// Only WSA requires saving state at game over, and never in
        /// multiplayer.
        /// </summary>
        public bool mustSaveStateOnGameOver() {
            if (!this.inMultiplayer) {
                switch (base.getPlatform()) {
                    case NComm.Platform.WSA:
                        return true;
                    default: break;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the game services before the base class finishes its own initialisation and calls
        /// cb.
        /// </summary>
        protected override void onCoreInited(Action cb) {
            base.initGameServices();
            base.onCoreInited(cb);
        }

        public bool hasGameServices() {
            switch (base.getPlatform()) {
                case NComm.Platform.iOS:
                case NComm.Platform.Android:
                case NComm.Platform.WSA:
                    return true;
                default: break;
            }
            return false;
        }

        /// <summary>
        /// WSA deliberately falls through to the default case, so only iOS and Android return true.
        /// </summary>
        public bool hasMoreGames() {
            switch (base.getPlatform()) {
                case NComm.Platform.iOS:
                case NComm.Platform.Android:
                    return true;
                case NComm.Platform.WSA:
                default: break;
            }
            return false;
        }

        public string getCurrentSkin() {
            return this.storage.get<string>(PREF_CURRENT_SKIN, DEFAULT_SKIN);
        }

        public bool isSkinPurchased(string skin) {
            // The default skin always counts as owned; every other skin is owned only when its
            // per-skin flag has been stored as true.
            return (skin == DEFAULT_SKIN) || this.storage.get<bool>(this.getSkinId(skin), false);
        }

        /// <summary>
        /// Throws when a non-default skin is given a price below 1. Choosing the current skin
        /// returns true with no charge. An unowned skin is bought only if the balance covers the
        /// price: with 500 stars and a price of 300, the balance drops to 200, the skin is flagged
        /// as owned and then selected, all written by the single commit at the end. If stars are
        /// short, nothing changes and false is returned.
        /// </summary>
        public bool selectSkin(string skin, int stars) {
            if ((stars < 1) && (skin != DEFAULT_SKIN)) {
                throw new Exception("Wrong stars count: " + stars);
            }
            if (this.getCurrentSkin().Equals(skin)) {
                return true;
            }
            if (!this.isSkinPurchased(skin)) {
                if (this.getStarsCount() < stars) {
                    return false;
                }
                // The deduction is staged without a commit so that the stars, the ownership flag
                // and the selection are stored together.
                this.onStarsPurchased(-stars, false);
                this.storage.set(this.getSkinId(skin), true);
            }
            this.storage.set(PREF_CURRENT_SKIN, skin);
            this.storage.commit();
            return true;
        }

        /// <summary>
        /// Purchase flags are stored per skin under the prefix plus the skin name, e.g. "skinbbase"
        /// and "red" give the key "skinbbasered".
        /// </summary>
        private string getSkinId(string skin) {
            return (PREF_SKIN_BUY_BASE + skin);
        }

        public bool mustShowGamesLoginButton() {
            return ((base.getPlatform() == NComm.Platform.Android) && (base.getGamesVariant() == Misc.PLATFORM_VARIANT_PLAY));
        }

        public void setGamesLoginStatusCB(Action<bool> cb) {
            this.gamesLoginStatusCB = cb;
        }

        /// <summary>
        /// Acts only where the login button is shown (Android, Play games variant) and flips
        /// between login and logout based on the current login state.
        /// </summary>
        public void toggleGamesLoginStatus() {
            if (this.mustShowGamesLoginButton()) {
                if (base.isLoggedInGameServices()) {
                    base.gamesServicesLogout();
                }
                else {
                    base.gamesServicesLogin();
                }
            }
        }

        /// <summary>
        /// Grants 250 stars, committed at once, only when the achievements manager reports that
        /// this mini-game score qualifies.
        /// </summary>
        public void onMiniGameNewScore(int score) {
            if (this.achievementsManager.onMiniGameNewScore(score)) {
                this.onStarsPurchased(250, true);
            }
        }

        public void onMiniGameOver(int score) {
            base.submitScore(this.getMiniGameLeaderboardId(), score);
        }

        public void onCreditsOpened() {
            this.achievementsManager.onCredits();
        }

        public void share(bool inSettings) {
            // A platform without a store (Other) has no market info to share.
            if (this.getMarketInfo() == null) {
                return;
            }
            string toShare;
            int x;
            int y;
            int xl;
            int yl;
            int w;
            int h;
            // A zero score, or sharing from settings, uses the generic text; otherwise one of four
            // score texts is picked at random, and any value other than 0, 1 or 2 falls into the
            // default text.
            if ((this.currentScore == 0) || inSettings) {
                toShare = "Test your ability of survival in Cosmo Run!";
            }
            else {
                switch (this.rand.Next(0, 4)) {
                    case 0:
                        toShare = "I’ve got " + this.currentScore + " points in Cosmo Run! Is your cosmic power stronger?";
                        break;

                    case 1:
                        toShare = "Scored " + this.currentScore + " in Cosmo Run! Dare to defy me?!";
                        break;

                    case 2:
                        toShare = "" + this.currentScore + " points in Cosmo Run! I'm a cosmic God! Try to beat me!";
                        break;

                    default:
                        toShare = "Got " + this.currentScore + " points in Cosmo Run! Obey me or run for more!";
                        break;
                }
            }
            // These numbers are the position and size values passed to the share call; WSA uses
            // one fixed set, while other platforms choose between two sets depending on
            // inSettings.
            switch (base.getPlatform()) {
                case NComm.Platform.WSA:
                    x = 300;
                    y = 300;
                    xl = 0;
                    yl = 0;
                    w = 50;
                    h = 50;
                    break;

                default:
                    if (inSettings) {
                        x = 419;
                        y = 886;
                        xl = 548;
                        yl = 650;
                    }
                    else {
                        x = 495;
                        y = 776;
                        xl = 783;
                        yl = 545;
                    }
                    w = 174;
                    h = 105;
                    break;
            }
            // When onShare returns true, the share is handed over to the achievements manager as a
            // delegate; when it returns false, the share runs here at once.
            if (!this.achievementsManager.onShare(delegate (bool status) {
                base.getSocial().share(toShare, this.getMarketInfo(), x, y, xl, yl, w, h);
            })) {
                base.getSocial().share(toShare, this.getMarketInfo(), x, y, xl, yl, w, h);
            }
        }

        public Storage getPublicStorage() {
            return this.publicStorage;
        }

        public int getGiftStars() {
            return this.giftStars;
        }

        public bool hasGift() {
            return (this.giftStars > 0);
        }

        /// <summary>
        /// Throws when there is no gift. Otherwise it credits the gift with an immediate commit and
        /// then clears it, so the same gift cannot be collected twice.
        /// </summary>
        public void onGiftTapped() {
            if (!this.hasGift()) {
                throw new Exception("No gift stars");
            }
            this.onStarsPurchased(this.giftStars, true);
            this.giftStars = 0;
        }

        public void showScores() {
            base.showScores(this.getLeaderboardId());
        }

        public void showMiniGameScores() {
            base.showScores(this.getMiniGameLeaderboardId());
        }

        /// <summary>
        /// iOS and WSA share one group leaderboard id; every other platform uses the other id.
        /// </summary>
        private string getLeaderboardId() {
            NComm.Platform platform = base.getPlatform();
            if ((platform == NComm.Platform.iOS) || (platform == NComm.Platform.WSA)) {
                return "grp.Cosmoboard";
            }
            return "LEADERBOARD_ID_MAIN";
        }

        private string getMiniGameLeaderboardId() {
            NComm.Platform platform = base.getPlatform();
            if ((platform == NComm.Platform.iOS) || (platform == NComm.Platform.WSA)) {
                return "grp.MiniGame";
            }
            return "LEADERBOARD_ID_MINIGAME";
        }

        public bool willShowInterstitial() {
            // An interstitial is shown only when ads are enabled and the ad provider reports one
            // ready.
            return (this.hasAds && base.getAds().hasIntAd());
        }

        public bool willShowAds() {
            return this.hasAds;
        }

        public void showAds() {
            if (this.hasAds) {
                base.getAds().showAds();
            }
        }

        public void hideAds() {
            if (this.hasAds) {
                base.getAds().hideAds();
            }
        }

        /// <summary>
        /// Stores the UI callback and then initialises the base in-app callback; onInAppCallback
        /// forwards each result to this callback.
        /// </summary>
        public void setInAppCallback(Action<bool, string> inAppCB) {
            this.inAppCB = inAppCB;
            base.initInAppCallback();
        }

        public void setScoreAndStarsUpdatedCB(Action<int, int, bool> scoresCallback, Action<int> starsCallback) {
            this.scoreUpdatedCB = scoresCallback;
            this.starsUpdatedCB = starsCallback;
        }

        /// <summary>
        /// Requests store data for the four star packs built in the constructor.
        /// </summary>
        public void getInAppStarsData(Action<Dictionary<string, StoreProduct>, string> cb) {
            base.getProductsData(consumables, cb);
        }

        public void getInAppAdsData(Action<StoreProduct, string> cb) {
            // The ad-removal product is requested with a different type value from the star packs
            // and carries no star amount.
            base.getProductData(new StoreProductRequestInfo(1, INAPP_NO_ADS, null), cb);
        }

        public void restorePurchases() {
            base.restorePurchases(consumables);
        }

        public int getStarsCount() {
            // Reads the balance from storage on every call; there is no cached copy, so staged but
            // uncommitted changes are seen at once.
            return this.storage.get<int>(PREF_STARS, 0);
        }

        public int getCurrentScore() {
            return this.currentScore;
        }

        public bool isSaveMeAvailable() {
            // Save-me is offered only in single-player and only once the run has scored at least
            // one point.
            return (!this.inMultiplayer && (this.currentScore > 0));
        }

        public bool hasStarsForSaveMe() {
            return (this.getStarsCount() >= this.getSaveMeCost());
        }

        /// <summary>
        /// Each collected star adds one star, staged without a commit, and three points; it does
        /// nothing in multiplayer.
        /// </summary>
        public void incrementStars() {
            if (!this.inMultiplayer) {
                this.onStarsPurchased(1, false);
                this.incrementScore(3, false);
            }
        }

        /// <summary>
        /// Throws if a run is already active. A fresh start clears the saved state and run counters
        /// in memory, then sets doNotReportBestScore when no best score exists yet, so a first game
        /// never flags a new best. This order matters because the reset clears
        /// doNotReportBestScore. A resumed start (gamePaused) keeps the current score and skips the
        /// interstitial preload.
        /// </summary>
        public void onGameStart(bool isMulti = false) {
            if (this.gameStarted) {
                throw new Exception("Game already started");
            }
            this.gameStarted = true;
            this.inMultiplayer = isMulti;
            if (!this.gamePaused) {
                this.saveGameState(null, false, false);
                this.doNotReportBestScore = this.bestScore == 0;
            }
            // Because of short-circuit evaluation, the achievements manager hears about the start
            // only in single-player; storage is committed for multiplayer, for a fresh start, or
            // when the manager asks for it.
            if ((this.inMultiplayer || this.achievementsManager.onGameStarted(false, this.gamePaused)) || !this.gamePaused) {
                this.storage.commit();
            }
            if (!this.gamePaused) {
                this.runInterstitialsLogic();
            }
            this.gamePaused = false;
            this.gameStartedFromSaveMe = false;
        }

        /// <summary>
        /// Throws if a run is active. The cost is read before saveMeCount is raised, so the first
        /// save-me costs 100 stars and the second costs 200. The stars, the achievement updates and
        /// the cleared gift are committed together. Returns false and changes nothing when stars
        /// are short.
        /// </summary>
        public bool onGameStartFromSaveMe() {
            if (this.gameStarted) {
                throw new Exception("Game already started");
            }
            if (this.hasStarsForSaveMe()) {
                int cost = this.getSaveMeCost();
                this.saveMeCount++;
                this.onStarsPurchased(-cost, false);
                this.gameStarted = true;
                this.giftStars = 0;
                this.achievementsManager.onSaveMe();
                this.achievementsManager.onGameStarted(true, false);
                this.storage.commit();
                this.runInterstitialsLogic();
                this.gameStartedFromSaveMe = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// After a user game over, shows an interstitial if one is ready and resets the ad game
        /// count; the screen is then shown later from the ad callback. Otherwise it counts the
        /// game, rolls the gift and shows the screen at once. Any other call shows the screen
        /// straight away.
        /// </summary>
        public void onGameOverScreenVisible(Action showScreen) {
            if (this.hasUserGameOver) {
                if (this.hasAds && base.getAds().hasIntAd()) {
                    this.adsGamesCount = 0;
                    base.getAds().showInterstitial();
                    this.adFinishedShowScreen = showScreen;
                }
                else {
                    this.adsGamesCount++;
                    this.runGiftLogic();
                    showScreen();
                }
                this.hasUserGameOver = false;
            }
            else {
                showScreen();
            }
        }

        /// <summary>
        /// Throws if no run is active. In single-player a positive score goes to the leaderboard. A
        /// user game over raises the game and gift counters and notifies achievements, passing
        /// whether the score equals an unreported best. Otherwise the game and gift counters are
        /// reset to zero and the ad count is raised.
        /// </summary>
        public void onGameOver(bool userGameOver) {
            if (!this.gameStarted) {
                throw new Exception("Game already stopped");
            }
            this.gameStarted = false;
            this.gamePaused = false;
            if (!this.inMultiplayer && (this.currentScore > 0)) {
                base.submitScore(this.getLeaderboardId(), this.currentScore);
            }
            if (userGameOver) {
                if (!this.inMultiplayer) {
                    this.gamesCount++;
                    this.giftGamesCount++;
                }
                this.hasUserGameOver = true;
                if (this.inMultiplayer) {
                    this.achievementsManager.onGameOverMultiplayer();
                }
                else {
                    this.achievementsManager.onGameOver(this.currentScore, (this.currentScore > 0) && ((this.currentScore == this.bestScore) && !this.bestScoreReported));
                }
            }
            else {
                this.gamesCount = 0;
                this.adsGamesCount++;
                this.giftGamesCount = 0;
            }
            // saveBestScore commits on its own when it stores a new best, so this commit covers
            // only the case where it did not; multiplayer does not commit here.
            if (!this.inMultiplayer && !this.saveBestScore()) {
                this.storage.commit();
            }
        }

        /// <summary>
        /// Throws if no run is active. The run is marked paused so that the next onGameStart
        /// resumes it; in single-player the score goes to achievements and storage is committed
        /// once.
        /// </summary>
        public void onGamePaused() {
            if (!this.gameStarted) {
                throw new Exception("Game already stopped");
            }
            this.gameStarted = false;
            this.gamePaused = true;
            if (!this.inMultiplayer) {
                this.achievementsManager.onGamePaused(this.currentScore);
                if (!this.saveBestScore()) {
                    this.storage.commit();
                }
            }
        }

        /// <summary>
        /// Throws if a run is active or nothing is saved. A state not saved as died is treated as a
        /// pause, so the next onGameStart continues it without resetting. The run counters are then
        /// loaded from the values saveGameState stored with that state.
        /// </summary>
        public void onGameRestoredFromSavedState() {
            if (this.gameStarted || !this.hasSavedGameState()) {
                throw new Exception("Game already started or there was no saved state");
            }
            this.gamePaused = !this.isSavedGameStateInDiedCondition();
            this.currentScore = this.storage.get<int>(PREF_G_SCORE, 0);
            this.saveMeCount = this.storage.get<int>(PREF_G_SAVEME, 0);
            this.bestScoreReported = this.storage.get<bool>(PREF_G_BEST_SCORE_REPORTED, false);
            this.doNotReportBestScore = this.storage.get<bool>(PREF_G_DO_NOT_REPORT_BEST_SCORE, false);
            this.gamesCount = this.storage.get<int>(PREF_G_GAMES_COUNT, 0);
            this.giftStars = this.storage.get<int>(PREF_G_GIFT_STARS, 0);
            this.giftGamesCount = this.storage.get<int>(PREF_G_GIFT_GAMES_COUNT, 0);
        }

        public bool reportAchievement(string achievementId, Action<bool> cb, bool forceReport = false) {
            // In multiplayer an achievement is reported only when forceReport is set; the progress
            // value is always 100.
            return ((forceReport || !this.inMultiplayer) && base.reportAchievement(achievementId, 100, cb));
        }

        public int getSaveMeCost() {
            // The price grows linearly with save-mes used in the run: 100, 200, 300 and so on.
            return ((this.saveMeCount + 1) * 100);
        }

        public int getBestScore() {
            return this.bestScore;
        }

        public void openCobraRun() {
            base.openStorePage("cobrarun", "APPLE_APP_ID", "STORE_APP_ID", "com.gallenia.cobra", "WINDOWS_PACKAGE_FAMILY_NAME", "Cobra Run", "WINDOWS_PHONE_APP_ID");
        }

        /// <summary>
        /// Preloads an interstitial only when ads are on. At exactly 3 counted games it happens by
        /// chance, for random values 51 to 99 out of 0 to 99. Above 3 it always happens, and
        /// onGameOverScreenVisible resets the count once an ad is shown.
        /// </summary>
        private void runInterstitialsLogic() {
            if (this.hasAds) {
                if (this.adsGamesCount == 3) {
                    if (this.rand.Next(0, 100) > 50) {
                        base.getAds().loadInterstitial();
                    }
                }
                else if (this.adsGamesCount > 3) {
                    base.getAds().loadInterstitial();
                }
            }
        }

        /// <summary>
        /// Single-player only, and at most one gift per call. The very first call ever grants a
        /// gift and stores a flag so that this never happens again. After that a gift comes for a
        /// score of at least 100 with a new best in a run not continued through save-me, by chance
        /// for 12 to 15 gift games, or always above 15.
        /// </summary>
        private void runGiftLogic() {
            if (!this.inMultiplayer) {
                if (!this.storage.get<bool>(PREF_PRIME_GIFT, false)) {
                    this.storage.set(PREF_PRIME_GIFT, true);
                    this.storage.commit();
                    this.giveGift();
                }
                else if (((this.currentScore >= 100) && this.bestScoreReported) && !this.gameStartedFromSaveMe) {
                    this.giveGift();
                }
                else if (((this.giftGamesCount >= 12) && (this.giftGamesCount <= 15)) && (this.rand.Next(0, 100) > 60)) {
                    this.giveGift();
                }
                else if (this.giftGamesCount > 15) {
                    this.giveGift();
                }
            }
        }

        /// <summary>
        /// Resets the gift game counter and rolls the gift amount from the range 30 to 70 using the
        /// random source.
        /// </summary>
        private void giveGift() {
            this.giftGamesCount = 0;
            this.giftStars = this.rand.Next(30, 70);
        }

        /// <summary>
        /// Public entry point: ignored in multiplayer, and it always commits. A null gameState
        /// clears the saved run.
        /// </summary>
        public void saveGameState(string gameState = null, bool died = false) {
            if (!this.inMultiplayer) {
                this.saveGameState(gameState, died, true);
            }
        }

        /// <summary>
        /// A non-null state stores a snapshot of the run counters beside it for
        /// onGameRestoredFromSavedState. A null state leaves the old snapshot keys in place, since
        /// hasSavedGameState then reports nothing saved, and resets the in-memory run values
        /// instead; gamesCount and giftGamesCount keep their values.
        /// </summary>
        private void saveGameState(string gameState, bool died, bool doCommit) {
            this.storage.set(PREF_G_STATE, gameState);
            this.storage.set(PREF_G_STATE_DIED, died);
            if (gameState != null) {
                this.storage.set(PREF_G_SCORE, this.currentScore);
                this.storage.set(PREF_G_SAVEME, this.saveMeCount);
                this.storage.set(PREF_G_BEST_SCORE_REPORTED, this.bestScoreReported);
                this.storage.set(PREF_G_DO_NOT_REPORT_BEST_SCORE, this.doNotReportBestScore);
                this.storage.set(PREF_G_GAMES_COUNT, this.gamesCount);
                this.storage.set(PREF_G_GIFT_STARS, this.giftStars);
                this.storage.set(PREF_G_GIFT_GAMES_COUNT, this.giftGamesCount);
            }
            else {
                this.currentScore = 0;
                this.saveMeCount = 0;
                this.bestScoreReported = false;
                this.doNotReportBestScore = false;
                this.giftStars = 0;
                this.gamePaused = false;
            }
            if (doCommit) {
                this.storage.commit();
            }
        }

        public bool hasSavedGameState() {
            // Multiplayer always reports no saved state, even when one is stored.
            return (!this.inMultiplayer && (this.getSavedGameState() != null));
        }

        public bool isSavedGameStateInDiedCondition() {
            return this.storage.get<bool>(PREF_G_STATE_DIED, false);
        }

        public string getSavedGameState() {
            return this.storage.get<string>(PREF_G_STATE, null);
        }

        public void incrementScore() {
            if (!this.inMultiplayer) {
                this.incrementScore(1, false);
            }
        }

        /// <summary>
        /// Adds to the score and tells achievements first. doUpdateBest becomes true only the first
        /// time in a run that the score passes the best, and only if reporting is allowed. For
        /// example, with a best of 10, going from 10 to 11 calls back with (11, 10, true) and
        /// raises the best to 11; the next point calls back with (12, 11, false).
        /// </summary>
        private void incrementScore(int inc, bool doCommit) {
            int old = this.currentScore;
            this.currentScore += inc;
            bool doUpdateBest = false;
            this.achievementsManager.onNewScore(inc, doCommit);
            if (this.currentScore > this.bestScore) {
                this.bestScore = this.currentScore;
                if (!this.bestScoreReported) {
                    this.bestScoreReported = true;
                    if (!this.doNotReportBestScore) {
                        doUpdateBest = true;
                    }
                }
            }
            if (this.scoreUpdatedCB != null) {
                this.scoreUpdatedCB(this.currentScore, old, doUpdateBest);
            }
        }

        /// <summary>
        /// Compares against the stored best, not the in-memory one: with 40 stored and 55 in
        /// memory, it writes 55, commits and returns true; with equal values it returns false and
        /// writes nothing.
        /// </summary>
        private bool saveBestScore() {
            if (this.bestScore > this.storage.get<int>(PREF_BEST_SCORE, 0)) {
                this.storage.set(PREF_BEST_SCORE, this.bestScore);
                this.storage.commit();
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success, ad removal is handled separately; any other id is looked up among the star
        /// packs, and the matching pack's star amount is credited with a commit. An unknown id
        /// credits nothing. The UI callback receives every result, failures included.
        /// </summary>
        protected override void onInAppCallback(bool status, string id, bool restored) {
            if (status) {
                if (id.Equals(INAPP_NO_ADS)) {
                    this.onRemoveAds(restored);
                }
                else {
                    foreach (StoreProductRequestInfo i in consumables) {
                        if (i.productId.Equals(id)) {
                            this.onStarsPurchased((int) i.userData, true);
                            break;
                        }
                    }
                }
            }
            if (this.inAppCB != null) {
                this.inAppCB(status, id);
            }
        }

        /// <summary>
        /// A fresh ad-removal purchase also grants 1000 stars. A restore does not grant
        /// them, so stars are not credited again when purchases are restored.
        /// </summary>
        private void onRemoveAds(bool restored) {
            this.hasAds = false;
            this.storage.set(PREF_ADS, false);
            // Calls the ads component directly because hasAds is already false here, so this
            // class's own hideAds would do nothing.
            base.getAds().hideAds();
            if (!restored) {
                this.onStarsPurchased(1000, false);
            }
            this.storage.commit();
        }

        /// <summary>
        /// Pass a negative amount to spend stars. The new balance is written as the stored value
        /// plus the amount, and the callback receives the balance read back after the write.
        /// Callers that stage several changes pass doCommit false and commit later.
        /// </summary>
        private void onStarsPurchased(int stars, bool doCommit) {
            this.storage.set(PREF_STARS, this.getStarsCount() + stars);
            if (doCommit) {
                this.storage.commit();
            }
            if (this.starsUpdatedCB != null) {
                this.starsUpdatedCB(this.getStarsCount());
            }
        }

        private MarketInfo getMarketInfo() {
            return base.getMarketInfo("APPLE_APP_ID", "STORE_APP_ID", "com.gallenia.verto", "WINDOWS_STORE_ID");
        }

        /// <summary>
        /// On the first failed login on Android with the Play games variant, one automatic sign-in prompt
        /// is triggered; the flag is stored before the prompt so it is never repeated.
        /// </summary>
        protected override void onGSLoginStatus(bool status) {
            base.onGSLoginStatus(status);
            if (status) {
                // A successful login triggers the one-time achievement sync.
                this.checkAchievements();
            }
            else if (((base.getPlatform() == NComm.Platform.Android) && (base.getGamesVariant() == Misc.PLATFORM_VARIANT_PLAY)) && !this.storage.get<bool>(PREF_INITIAL_LOGIN, false)) {
                this.storage.set(PREF_INITIAL_LOGIN, true);
                this.storage.commit();
                base.getGameLib().authenticateUser();
            }
            // The login-state callback fires only where the login button exists and a listener has
            // been set.
            if ((this.mustShowGamesLoginButton() && (this.gamesLoginStatusCB != null))) {
                this.gamesLoginStatusCB(status);
            }
        }

        /// <summary>
        /// Fetches the player's achievements from the game library only until the manager reports
        /// that they have been checked, then hands the list to the manager.
        /// </summary>
        private void checkAchievements() {
            if (!this.achievementsManager.haveAchievementsBeenChecked()) {
                base.getGameLib().getAchievements(delegate (List<Achievement> list) {
                    this.achievementsManager.checkAchievements(list);
                });
            }
        }
    }
}
