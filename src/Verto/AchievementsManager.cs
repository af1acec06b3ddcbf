namespace Verto {
    using NativeComm.components.gamelib;
    using NativeComm.storage;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Counts what VCore tells it and reports each achievement once through VCore.reportAchievement.
    /// The counts and the reported flags live in the storage it is given; VCore commits it after
    /// the game's start, save-me, pause and single-player game over, and the manager commits it
    /// itself after the other events.
    /// </summary>
    public class AchievementsManager {
        private const string PREF_STARTS = "achst";
        private const string PREF_TOTAL_SCORE = "achsc";
        private const string PREF_SAVE_ME = "achsm";
        private const string PREF_GAMES = "achgo";
        private const string PREF_MULTI_GAMES = "achmp";
        private const string PREF_BEST_RUN = "achbr";
        private const string PREF_CREDITS = "achcr";
        private const string PREF_MINI_GAME = "achmg";
        /// <summary>
        /// The reported flag of an achievement is this prefix plus its id.
        /// </summary>
        private const string PREF_DONE = "achd";
        public const int MINI_GAME_SCORE = 500;

        private readonly VCore core;
        private readonly AchievementsDataBase data;
        private readonly Storage storage;
        private bool achievementsChecked;

        public AchievementsManager(VCore core, AchievementsDataBase data, Storage storage) {
            this.core = core;
            this.data = data;
            this.storage = storage;
        }

        /// <summary>
        /// A fresh start counts one game. Returns true when something changed that needs a commit.
        /// </summary>
        public bool onGameStarted(bool fromSaveMe, bool resumed) {
            bool changed = false;
            if (!fromSaveMe && !resumed) {
                this.add(PREF_STARTS, 1);
                changed = true;
            }
            return this.reportReached() | changed;
        }

        public void onNewScore(int inc, bool doCommit) {
            int total = this.add(PREF_TOTAL_SCORE, inc);
            bool marked = this.report(this.data.totalScore1000, total >= 1000);
            marked |= this.report(this.data.totalScore10000, total >= 10000);
            if (doCommit || marked) {
                this.storage.commit();
            }
        }

        public void onSaveMe() {
            this.add(PREF_SAVE_ME, 1);
            this.reportReached();
        }

        /// <summary>
        /// The run's score so far counts, so a run that is never ended still reaches its score
        /// achievements.
        /// </summary>
        public void onGamePaused(int score) {
            this.onRunScore(score);
            this.reportReached();
        }

        public void onGameOver(int score, bool newBest) {
            this.add(PREF_GAMES, 1);
            this.onRunScore(score);
            this.reportReached();
        }

        /// <summary>
        /// VCore does not commit after a multiplayer game, and refuses reports in multiplayer unless
        /// they are forced.
        /// </summary>
        public void onGameOverMultiplayer() {
            this.add(PREF_MULTI_GAMES, 1);
            this.report(this.data.multiplayer, true, true);
            this.storage.commit();
        }

        public void onCredits() {
            this.add(PREF_CREDITS, 1);
            this.reportReached();
            this.storage.commit();
        }

        /// <summary>
        /// Returns true only the first time the mini-game score reaches MINI_GAME_SCORE.
        /// </summary>
        public bool onMiniGameNewScore(int score) {
            if ((score < MINI_GAME_SCORE) || this.storage.get<bool>(PREF_MINI_GAME, false)) {
                return false;
            }
            this.storage.set(PREF_MINI_GAME, true);
            this.reportReached();
            this.storage.commit();
            return true;
        }

        /// <summary>
        /// Takes the share while the share achievement is not reported: it reports it and runs the
        /// share from the report's callback, whatever its status. Returns false when it does not
        /// take it.
        /// </summary>
        public bool onShare(Action<bool> cb) {
            if (this.isDone(this.data.share)) {
                return false;
            }
            bool taken = this.core.reportAchievement(this.data.share, delegate (bool status) {
                this.onReported(this.data.share, status);
                cb(status);
            });
            if (taken) {
                this.setDone(this.data.share, true);
                this.storage.commit();
            }
            return taken;
        }

        public bool haveAchievementsBeenChecked() {
            return this.achievementsChecked;
        }

        /// <summary>
        /// Marks as reported those that the game service lists as complete. A null list (the
        /// service failed) leaves them unchecked.
        /// </summary>
        public void checkAchievements(List<Achievement> list) {
            if (list == null) {
                return;
            }
            foreach (Achievement a in list) {
                if (a.progress >= 100) {
                    this.setDone(a.id, true);
                }
            }
            this.achievementsChecked = true;
            this.storage.commit();
        }

        private void onRunScore(int score) {
            if (score > this.storage.get<int>(PREF_BEST_RUN, 0)) {
                this.storage.set(PREF_BEST_RUN, score);
            }
        }

        /// <summary>
        /// Reports every achievement that its count has reached and that is not reported yet.
        /// Returns true when one was marked as reported.
        /// </summary>
        private bool reportReached() {
            int bestRun = this.storage.get<int>(PREF_BEST_RUN, 0);
            int games = this.storage.get<int>(PREF_GAMES, 0);
            int total = this.storage.get<int>(PREF_TOTAL_SCORE, 0);
            bool marked = this.report(this.data.firstGame, this.storage.get<int>(PREF_STARTS, 0) >= 1);
            marked |= this.report(this.data.games10, games >= 10);
            marked |= this.report(this.data.games100, games >= 100);
            marked |= this.report(this.data.score25, bestRun >= 25);
            marked |= this.report(this.data.score50, bestRun >= 50);
            marked |= this.report(this.data.score100, bestRun >= 100);
            marked |= this.report(this.data.totalScore1000, total >= 1000);
            marked |= this.report(this.data.totalScore10000, total >= 10000);
            marked |= this.report(this.data.saveMe, this.storage.get<int>(PREF_SAVE_ME, 0) >= 1);
            marked |= this.report(this.data.multiplayer, this.storage.get<int>(PREF_MULTI_GAMES, 0) >= 1);
            marked |= this.report(this.data.credits, this.storage.get<int>(PREF_CREDITS, 0) >= 1);
            marked |= this.report(this.data.miniGame, this.storage.get<bool>(PREF_MINI_GAME, false));
            return marked;
        }

        /// <summary>
        /// Marked as reported when the report goes out; a failed report clears the mark so it is
        /// tried again. Returns true when it marked it.
        /// </summary>
        private bool report(string id, bool reached, bool force = false) {
            if (!reached || this.isDone(id)) {
                return false;
            }
            if (this.core.reportAchievement(id, delegate (bool status) {
                this.onReported(id, status);
            }, force)) {
                this.setDone(id, true);
                return true;
            }
            return false;
        }

        private void onReported(string id, bool status) {
            if (!status) {
                this.setDone(id, false);
                this.storage.commit();
            }
        }

        private bool isDone(string id) {
            return this.storage.get<bool>(PREF_DONE + id, false);
        }

        private void setDone(string id, bool done) {
            this.storage.set(PREF_DONE + id, done);
        }

        private int add(string key, int inc) {
            int v = this.storage.get<int>(key, 0) + inc;
            this.storage.set(key, v);
            return v;
        }
    }
}
