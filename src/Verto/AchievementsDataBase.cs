namespace Verto {

    /// <summary>
    /// The ids of the achievements on the game services (Google Play and the others without their
    /// own set).
    /// </summary>
    public class AchievementsDataBase {
        public readonly string firstGame;
        public readonly string games10;
        public readonly string games100;
        public readonly string score25;
        public readonly string score50;
        public readonly string score100;
        public readonly string totalScore1000;
        public readonly string totalScore10000;
        public readonly string saveMe;
        public readonly string multiplayer;
        public readonly string credits;
        public readonly string share;
        public readonly string miniGame;

        public AchievementsDataBase() : this("ACHIEVEMENT_ID_") {
        }

        protected AchievementsDataBase(string prefix) {
            this.firstGame = prefix + "FIRST_GAME";
            this.games10 = prefix + "GAMES_10";
            this.games100 = prefix + "GAMES_100";
            this.score25 = prefix + "SCORE_25";
            this.score50 = prefix + "SCORE_50";
            this.score100 = prefix + "SCORE_100";
            this.totalScore1000 = prefix + "TOTAL_SCORE_1000";
            this.totalScore10000 = prefix + "TOTAL_SCORE_10000";
            this.saveMe = prefix + "SAVE_ME";
            this.multiplayer = prefix + "MULTIPLAYER";
            this.credits = prefix + "CREDITS";
            this.share = prefix + "SHARE";
            this.miniGame = prefix + "MINI_GAME";
        }
    }

    /// <summary>
    /// The ids of the achievements on Game Center (also used on WSA), in the group of the
    /// leaderboards.
    /// </summary>
    public class AchievementsDataiOS : AchievementsDataBase {
        public AchievementsDataiOS() : base("grp.ACHIEVEMENT_ID_") {
        }
    }
}
