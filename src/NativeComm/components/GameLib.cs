using System;
using System.Threading;
using System.Collections.Generic;
using NativeComm.components.gamelib;

namespace NativeComm.components {
	/// <summary>
	/// Component for working with game access lib.
	/// </summary>
	public class GameLib : BaseComp {

		// --- call back types   ---
		public enum TBErr {
			/// <summary>
			/// CANCEL is only passed when a create-match reply has type MATCH_CANCEL; every other
			/// failure maps to OTHER.
			/// </summary>
			CANCEL = 0,
			OTHER
		}

		/// <summary>
		/// Game services asked for at login.
		/// </summary>
		public enum GAMES_SERVICES_TYPE { LEADERBOARD = 1 }

		// --- Other consts ---

		/// <summary>
		/// Login request status code - Login is OK but need to initiate TB invite match and accept match requests.
		/// </summary>
		public const int LOGIN_NO = 3;

		/// <summary>
		/// Different photo size asked from the service.
		/// </summary>
		public const int PHOTO_SIZE_SMALL = 1;

		/// <summary>
		/// Different photo size asked from the service.
		/// </summary>
		public const int PHOTO_SIZE_NORMAL = 2;

		/// <summary>
		/// Callback - match got canceled.
		/// </summary>
		private const int MATCH_CANCEL = 3;

		/// <summary>
		/// Player won the match
		/// </summary>
		public const int PLAYER_OUT_WON = 1;

		/// <summary>
		/// Player lost the match
		/// </summary>
		public const int PLAYER_OUT_LOST = 2;

		/// <summary>
		/// Match ended in a tie
		/// </summary>
		public const int PLAYER_OUT_TIE = 3;

		// --- Command IDs **Must Be In sync with the backend**  ---

		private const int INIT_LOGIN = 1;
		private const int AUTH_USER = 2;
		private const int CREATE_TB_GAME = 3;
		private const int LOAD_GAMES = 4;
		private const int GET_PLAYER_INFO = 5;
		private const int GET_TB_GAME_DATA = 6;
		private const int TB_SEND_MOVE = 7;
		private const int TB_END_MATCH = 8;
		private const int TB_NUDGE = 9;
		private const int TB_RESP_INVITE = 10;
		private const int TB_REMATCH = 11;
		private const int TB_REMOVE_GAME = 12;
		private const int TB_QUIT_OUT = 13;
		private const int LOAD_FRIENDS = 14;
		private const int FRIENDS_REQUEST = 15;
		private const int SET_SCORE = 16;
		private const int GET_SCORE = 17;
		private const int SHOW_SCORES = 18;
		private const int LOAD_ACHIEVEMENTS = 19;
		private const int REPORT_ACHIEVEMENT = 20;
		private const int GET_FRIENDS_BEST_SCORE = 21;
		private const int SHOW_ACHIEVEMENTS = 22;
		private const int GET_ACHIEVEMENTS = 23;
		private const int LOGOUT_USER = 24;

		// --- Response IDs **Must Be In sync with the backend**  ---

		private const int R_LOGIN = 1;
		/// <summary>
		/// Replies use their own numbering: the answer to CREATE_TB_GAME (3) arrives as
		/// R_CREATE_TB_GAME (2). R_TB_TURN_EVENT, R_TB_END and R_TB_REQUEST_MATCH arrive with no
		/// command of their own.
		/// </summary>
		private const int R_CREATE_TB_GAME = 2;
		private const int R_LOAD_GAMES = 3;
		private const int R_GET_PLAYER_INFO = 4;
		private const int R_GET_TB_GAME_DATA = 5;
		private const int R_TB_SEND_MOVE = 6;
		private const int R_TB_TURN_EVENT = 7;
		private const int R_TB_END = 8;
		private const int R_TB_END_MATCH = 9;
		private const int R_TB_REQUEST_MATCH = 10;
		private const int R_TB_ACCEPT_INVITE = 11;
		private const int R_TB_NUDGE = 12;
		private const int R_TB_RESP_INVITE = 13;
		private const int R_TB_REMATCH = 14;
		private const int R_TB_REMOVE_GAME = 15;
		private const int R_TB_QUIT_OUT = 16;
		private const int R_LOAD_FRIENDS = 17;
		private const int R_FRIENDS_REQUEST = 18;
		private const int R_GET_SCORE = 19;
		private const int R_LOAD_ACHIEVEMENTS = 20;
		private const int R_GET_FRIENDS_BEST_SCORE = 21;
		private const int R_GET_ACHIEVEMENTS = 22;
		private const int R_REPORT_ACHIEVEMENT = 23;

		// --- Passed callbacks ---

		private Action<GameLib, int> loginStatus;
		/// <summary>
		/// The login and match callbacks stay set until the next initLogin replaces them. The match
		/// ones may be null, and pushed events are then dropped.
		/// </summary>
		private Action<TBGameInfo, bool> matchUpdated;
		private Action<TBGameInfo> matchEnded;
		private Action<List<object>> matchRequest;

		// --- other fields ---

		private UserInfo currentUser;

		public GameLib (int commId, NComm nComm) : base (commId, nComm) { }

		/// <summary>
		/// Gets the currently logged in user info.
		/// </summary>
		/// <returns>The user info.</returns>
		public UserInfo getUserInfo () {
			// Null until a successful login reply, and null again after a failed one.
			return currentUser;
		}

		/// <summary>
		/// Initializes the login.
		/// If is called multiple times, and user is already logged in, only local data would be initiated. The API would override the login status though.
		/// </summary>
		/// <param name="loginStatus">Login status.</param>
		/// <param name="matchUpdated">Match updated for updated matches - called when ever there is an update. It can be notify (in that case hasChanges is true) when info got updated or when it needs updating. In the later case hasChanges is false and the match should be reloaded. </param>
		/// <param name="matchEnded">Match has ended.</param>
		/// <param name="matchRequest">Match request. The received list of ids are <see cref="String"> ids if a match is request feom on of the players and <see cref="Int32"> giving possible automatch.</see></param>
		/// <param name="photoSize">Photo small or Normal avatar</param>
		public void initLogin (Action<GameLib, int> loginStatus, Action<TBGameInfo, bool> matchUpdated, Action<TBGameInfo> matchEnded, Action<List<object>> matchRequest, int photoSize) {
			// Callbacks are stored before the request goes out, so the login reply and any pushed
			// match events can find them.
			this.loginStatus = loginStatus;
			this.matchUpdated = matchUpdated;
			this.matchEnded = matchEnded;
			this.matchRequest = matchRequest;
			// No reply callback is registered. The result comes back as R_LOGIN and goes to
			// loginStatus, and the photo size travels in arg1.
			this.send (INIT_LOGIN, 0, photoSize, 0, null);
		}

		/// <summary>
		/// Authenticates the user.
		/// </summary>
		public void authenticateUser () {
			// Request id 0 marks a command with no reply callback of its own. The same holds for
			// logoutUser, setScore, showScores and showAchievements.
			this.send (AUTH_USER, 0);
		}

		/// <summary>
		/// Logouts the user.
		/// </summary>
		public void logoutUser () {
			this.send (LOGOUT_USER, 0);
		}

		/// <summary>
		/// Creates the turn based match with the list of players.
		/// </summary>
		/// <param name="minPlayers">Minimum players. 2</param>
		/// <param name="maxPlayers">Max players. 8</param>
		/// <param name="message">Invite message</param>
		/// <param name="group">Random auto match group.</param>
		/// <param name="mask">Match mask.</param>
		/// <param name="ids">Pre-selected list of players <see cref="String"> ids.</see></param>
		/// <param name="onSuccess">On success Instance to match setup with all the details.</param>
		/// <param name="onError">Status of the error.</param>
		public void createTurnBasedGame (int minPlayers, int maxPlayers, String message, uint group, uint mask,
			List<object> ids, Action<GameLib, TBGameInfo> onSuccess, Action<GameLib, TBErr> onError) {

			var data = new Dictionary<String, object> ();
			// Group and mask are always sent. Player ids and the message are left out when null
			// rather than sent as null.
			data ["gr"] = group;
			data ["ms"] = mask;

			if (ids != null) {
				data ["ids"] = ids;
			}
			if (message != null) {
				data ["msg"] = message;
			}

			// onTBGameResult reads slot 0 on success and slot 1 on cancel or error, so the array
			// order must match.
			var cid = this.addCallbacks (new object[] { onSuccess, onError });

			// The player limits travel in arg1 and arg2; everything else goes in the dictionary.
			this.send (CREATE_TB_GAME, cid, minPlayers, maxPlayers, data);
		}

		/// <summary>
		/// Offer a rematch.
		/// </summary>
		/// <param name="gameId"> Game ID to rematch - The calling player would automatically accept the request.</param>
		/// <param name="onSuccess">On success New game info.</param>
		/// <param name="onError">On error.</param>
		public void rematch (string gameId, Action<TBGameInfo> onSuccess, Action onError) {

			Dictionary<string, object> data = new Dictionary<string, object> ();
			data ["g"] = gameId;

			// Success gets a TBGameInfo built from the reply. Any failure calls onError with no
			// details.
			var cid = this.addCallbacks (new object[] { onSuccess, onError });

			this.send (TB_REMATCH, cid, 0, 0, data);
		}


		/// <summary>
		/// Loads the games.
		/// </summary>
		/// <param name="onLoadTBSuccess">On load TB success list of games instances.</param>
		/// <param name="onLoadTBError">On load TB error - Status code.</param>
		public void loadTurnBasedGames (Action<GameLib, List<TBGameInfo>> onLoadTBSuccess, Action<GameLib, TBErr> onLoadTBError) {

			// onLoadGames reads slot 0 on success and slot 1 on error.
			var cid = this.addCallbacks (new object[] { onLoadTBSuccess, onLoadTBError });

			this.send (LOAD_GAMES, cid);

		}

		/// <summary>
		/// Gets the player information of the supplied ids.
		/// </summary>
		/// <param name="playerIds">Player identifiers.</param>
		/// <param name="photoSize">Photo size <see cref="GameLib.PHOTO_SIZE_SMALL"> or </see><see cref="GameLib.PHOTO_SIZE_NORMAL"/></param>
		/// <param name="onPlayerInfoSuccess">On player info success the list of user infos.</param>
		/// <param name="onPlayerInfoError">On player info error status code.</param>
		public void getPlayerInfo (List<string> playerIds, int photoSize, Action<List<UserInfo>> onPlayerInfoSuccess, Action<GameLib, TBErr> onPlayerInfoError) {

			var data = new Dictionary<String, object> ();
			data.Add ("i", playerIds);

			// Success takes only the list, while the error callback takes GameLib and TBErr.
			// onGetPlayerInfo reads each slot as exactly these delegate types, so a signature
			// changed here must be changed there too.
			var cid = this.addCallbacks (new object[] { onPlayerInfoSuccess, onPlayerInfoError });

			this.send (GET_PLAYER_INFO, cid, photoSize, 0, data);
		}

		/// <summary>
		/// Gets the game data of the current game.
		/// If the game is already over and you want to sync again the game may return 0 bytes.
		/// </summary>
		/// <param name="gameId">Game identifier string.</param>
		/// <param name="onGameDataSuccess">On game data success the byte array is base64 encoded from the server and decoded here.</param>
		/// <param name="onGameDataError">On game data error.</param>
		public void getTBGameData (string gameId, Action<byte[]> onGameDataSuccess, Action<GameLib, TBErr> onGameDataError) {

			var data = new Dictionary<String, object> ();
			data.Add ("i", gameId);

			// A success reply with a null "d" reaches onGameDataSuccess as a null array, not an
			// empty one.
			var cid = this.addCallbacks (new object[] { onGameDataSuccess, onGameDataError });

			this.send (GET_TB_GAME_DATA, cid, 0, 0, data);
		}

		/// <summary>
		/// Sends turn information to the server.
		/// </summary>
		/// <param name="gameId">Game identifier string.</param>
		/// <param name="nextParticipants">Next participants list of integers.</param>
		/// <param name="timeout">Timeout in milliseconds.</param>
		/// <param name="message">Message.</param>
		/// <param name="moveData">Move data to send to the server.</param>
		/// <param name="onTBSendSuccess">On TB send success with new game state.</param>
		/// <param name="onTBSendError">On TB send error.</param>
		public void tbSendMove (string gameId, List<int> nextParticipants, long timeout, string message, byte[] moveData, Action<TBGameInfo> onTBSendSuccess, Action onTBSendError) {

			var data = new Dictionary<String, object> ();
			data ["g"] = gameId;
			data ["n"] = nextParticipants;
			data ["t"] = timeout;
			// moveData must not be null, since Convert.ToBase64String rejects null. For example,
			// bytes {1, 2, 3} go out as "AQID".
			data ["md"] = Convert.ToBase64String (moveData);

			if (message != null) {
				data ["ms"] = message;
			}

			var cid = this.addCallbacks (new object[] { onTBSendSuccess, onTBSendError });

			// This overload carries no arg1 or arg2; everything is in the dictionary.
			this.send (TB_SEND_MOVE, cid, data);
		}

		/// <summary>
		/// Ends the turn based match.
		/// </summary>
		/// <param name="gameId">Game identifier string.</param>
		/// <param name="gameData">Game data bytes for archive.</param>
		/// <param name="message">Finish message to be sent to all clients.</param>
		/// <param name="playerStates">Player states of the index relative to the match data array.</param>
		/// <param name="onTBEndSuccess">On TB end success.</param>
		/// <param name="onTBEndError">On TB end error.</param>
		public void tbEndMatch (string gameId, byte[] gameData, string message, List<int> playerStates, Action<TBGameInfo> onTBEndSuccess, Action onTBEndError) {
			var data = new Dictionary<String, object> ();
			data ["g"] = gameId;
			// gameData must not be null, for the same Base64 reason as in tbSendMove.
			data ["gd"] = Convert.ToBase64String (gameData);
			// Entry i of playerStates belongs to participant i of the match data, so the list must
			// follow that order.
			data ["p"] = playerStates;

			if (message != null) {
				data ["ms"] = message;
			}

			var cid = this.addCallbacks (new object[] { onTBEndSuccess, onTBEndError });

			this.send (TB_END_MATCH, cid, data);
		}

		/// <summary>
		/// Sends "Remind" notification to all the specified users.
		/// </summary>
		/// <param name="gameId"> Game ID to remind.</param>
		/// <param name="players"> List of ids to delegate the nudge in TURN BASED games.</param>
		/// <param name="message">Message sent when in turn based.</param>
		/// <param name="onStatus"> On status - true if client succeeded, false otherwise.</param>
		public void tbNudge (string gameId, List<int> players, string message, Action<bool> onStatus) {
			var data = new Dictionary<String, object> ();
			data ["g"] = gameId;
			data ["p"] = players;
			// Unlike the other calls, the message key is set even when message is null.
			data ["m"] = message;

			// A single slot: onTBNudge reads only slot 0 and passes it arg1 == 1 from the reply.
			var cid = this.addCallbacks (new object[] { onStatus });

			this.send (TB_NUDGE, cid, data);
		}

		/// <summary>
		/// Sends the response to a TB invite.
		/// </summary>
		/// <param name="gameId">Game id.</param>
		/// <param name="accept">If set to <c>true</c> accept.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public void tbRespInvite (string gameId, bool accept, Action<TBGameInfo> onSuccess, Action onError) {
			var data = new Dictionary<String, object> ();
			data ["g"] = gameId;

			// onSuccess must accept null, because a success reply without an "i" key is passed on
			// as null.
			var cid = this.addCallbacks (new object[] { onSuccess, onError });

			// The answer is encoded in arg1: 1 for accept, 0 for decline.
			this.send (TB_RESP_INVITE, cid, accept ? 1 : 0, 0, data);
		}


		/// <summary>
		/// Remove a game.
		/// </summary>
		/// <param name="gameId">Game identifier string.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public void removeGame (string gameId, Action onSuccess, Action onError) {

			Dictionary<string, object> data = new Dictionary<String, object> ();
			data ["g"] = gameId;

			var cid = this.addCallbacks (new object[] { onSuccess, onError });

			this.send (TB_REMOVE_GAME, cid, 0, 0, data);

		}

		/// <summary>
		/// Quit a game out of turn.
		/// </summary>
		/// <param name="gameId">Game identifier string.</param>
		/// <param name="outcome">Game outcome - one of {<see cref="PLAYER_OUT_WON">, <see cref="PLAYER_OUT_LOST">, <see cref="PLAYER_OUT_TIE"> }</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onError">On error.</param>
		public void quitOutOfTurn (string gameId, int outcome, Action onSuccess, Action onError) {

			Dictionary<string, object> data = new Dictionary<String, object> ();
			data ["g"] = gameId;

			var cid = this.addCallbacks (new object[] { onSuccess, onError });

			// The outcome rides in arg1; pass one of the PLAYER_OUT_ values.
			this.send (TB_QUIT_OUT, cid, outcome, 0, data);

		}

		/// <summary>
		/// Loads the friends list - The friends ids that are in this game .
		/// </summary>
		/// <param name="onSuccess">On success - The list of ids that are in the same game configuration as the user.</param>
		/// <param name="onError">On error.</param>
		public void loadFriends (Action<List<string>> onSuccess, Action onError) {

			var cid = this.addCallbacks (new object[] { onSuccess, onError });

			this.send (LOAD_FRIENDS, cid, 0, 0, null);
		}

		/// <summary>
		/// Requests more friends.
		/// </summary>
		/// <param name="ids">List of friends ids to request.</param>
		/// <param name="onFinished">On finished.</param>
		public void friendsRequest(List<string> ids, Action onFinished) {

			Dictionary<string, object> data = new Dictionary<String, object> ();
			data ["f"] = ids;

			// Only one slot: the R_FRIENDS_REQUEST reply calls onFinished without reading any
			// status.
			var cid = addCallbacks (new object[] { onFinished });

			send (FRIENDS_REQUEST, cid, 0, 0, data);
		}


		/// <summary>
		/// Sets the score to leaderboard.
		/// </summary>
		/// <param name="leaderboardId">Leaderboard identifier.</param>
		/// <param name="score">Score.</param>
		public void setScore (string leaderboardId, int score) {
			Dictionary<string, object> data = new Dictionary<String, object> ();
			data ["l"] = leaderboardId;

			// The score travels in arg1, so it is limited to the int range.
			this.send (SET_SCORE, 0, score, 0, data);
		}

		/// <summary>
		/// Gets the score for local player.
		/// What is returned is all of the current user score like today, yesterday or all time.
		/// </summary>
		/// <param name="leaderboardId">Leaderboard identifier.</param>
		/// <param name="onScore">On score.</param>
		public void getScoreForLocalPlayer (string leaderboardId, Action<int, bool> onScore) {
			Dictionary<string, object> data = new Dictionary<string, object> ();
			data ["l"] = leaderboardId;

			// The reply gives the score in arg2 and success as arg1 == 1.
			var cid = this.addCallbacks (new object[] { onScore });

			this.send (GET_SCORE, cid, 0, 0, data);
		}

		/// <summary>
		/// Shows the scores and ranks.
		/// </summary>
		/// <param name="leaderboardId">Leaderboard identifier.</param>
		public void showScores (string leaderboardId) {
			Dictionary<string, object> data = new Dictionary<string, object> ();
			data ["l"] = leaderboardId;

			this.send (SHOW_SCORES, 0, 0, 0, data);
		}

		/// <summary>
		/// Loads the achievements.
		/// </summary>
		/// <param name="cb">Call back.</param>
		public void loadAchievements (Action<bool> cb) {

			var cid = this.addCallbacks (new object[] { cb });

			this.send (LOAD_ACHIEVEMENTS, cid, 0, 0, null);
		}

		/// <summary>
		/// Reports the achievement progress.
		/// </summary>
		/// <param name="aId">Achievement identifier.</param>
		/// <param name="percent">Percent.</param>
		/// <param name="cb">Call back.</param>
		public void reportAchievement (string aId, int percent, Action<bool> cb) {
			Dictionary<string, object> data = new Dictionary<string, object> ();
			data ["a"] = aId;
			// The percent is sent as given; values outside 0 to 100 are not clamped here.
			data ["p"] = percent;

			var cid = this.addCallbacks (new object[] { cb });

			this.send (REPORT_ACHIEVEMENT, cid, 0, 0, data);
		}

		/// <summary>
		/// Gets the friends best score.
		/// </summary>
		/// <param name="leaderboardId">Leaderboard identifier.</param>
		/// <param name="cb">Call back.</param>
		public void getFriendsBestScore (string leaderboardId, Action<int, bool> cb) {

			Dictionary<string, object> data = new Dictionary<string, object> ();
			data ["l"] = leaderboardId;

			var cid = this.addCallbacks (new object[] { cb });

			this.send (GET_FRIENDS_BEST_SCORE, cid, 0, 0, data);
		}

		/// <summary>
		/// Shows the achievements.
		/// </summary>
		public void showAchievements () {
			this.send (SHOW_ACHIEVEMENTS, 0);
		}

		/// <summary>
		/// Gets the achievements.
		/// </summary>
		/// <param name="cb">Call back.</param>
		public void getAchievements (Action<List<Achievement>> cb) {

			// On failure the callback gets null instead of a list.
			var cid = this.addCallbacks (new object[] { cb });

			this.send (GET_ACHIEVEMENTS, cid, 0, 0, null);
		}

		// ---------------------------- Response Handlers -----------------------

		override public void handleCommand (int command, int reqId, int arg1, int arg2, Dictionary<string, object> data) {

			// Dispatch is on the response numbers. A number that matches no case is dropped
			// without calling anything.
			switch (command) {
			case R_LOGIN:
				loginResult (arg1, data);
				break;
			case R_CREATE_TB_GAME:
				onTBGameResult (arg1, reqId, data);
				break;
			case R_LOAD_GAMES:
				onLoadGames (data, arg1, reqId);
				break;
			case R_GET_PLAYER_INFO:
				onGetPlayerInfo (data, arg1, reqId);
				break;
			case R_GET_TB_GAME_DATA:
				onTBGetGameData (data, arg1, reqId);
				break;
			case R_TB_SEND_MOVE:
				onTBSendMove (arg1, reqId, data);
				break;
			case R_TB_TURN_EVENT:
				// arg1 == 1 becomes the bool passed to matchUpdated.
				onTBTurnEvent (data, arg1 == 1);
				break;
			case R_TB_END:
				onTBEnd (data);
				break;
			case R_TB_END_MATCH:
				onTBEndMatch (arg1, reqId, data);
				break;
			case R_TB_REQUEST_MATCH:
				onTBRequestMatch (data);
				break;
			case R_TB_NUDGE:
				onTBNudge (arg1 == 1, reqId);
				break;
			case R_TB_RESP_INVITE:
				onTBRespInvite (arg1 == 1, reqId, data);
				break;
			case R_TB_REMATCH:
				onTBRematch (arg1 == 1, reqId, data);
				break;
			case R_TB_REMOVE_GAME:
				onTBRemoveGame (arg1 == 1, reqId);
				break;
			case R_TB_QUIT_OUT:
				onTBQuitOut (arg1 == 1, reqId);
				break;
			case R_LOAD_FRIENDS:
				onFriendsLoaded (arg1 == 1, reqId, data);
				break;
			case R_FRIENDS_REQUEST:
				// The status in arg1 is not read; the single callback always runs.
				var cbFriendsRequest = getCallback<Action> (reqId, 0);
				cbFriendsRequest ();
				break;
			case R_GET_SCORE:
				var cbScore = getCallback<Action< int, bool>> (reqId, 0);
				// The score comes in arg2 and the success flag in arg1.
				cbScore (arg2, arg1 == 1);
				break;
			case R_LOAD_ACHIEVEMENTS:
				var cbAchLoaded = getCallback<Action< bool>> (reqId, 0);
				cbAchLoaded (arg1 == 1);
				break;
			case R_GET_FRIENDS_BEST_SCORE:
				var cbFScore = getCallback<Action< int, bool>> (reqId, 0);
				cbFScore (arg2, arg1 == 1);
				break;
			case R_GET_ACHIEVEMENTS:
				onGetAchievements (reqId, arg1 == 1, data);
				break;
			case R_REPORT_ACHIEVEMENT:
				var cbReportAch = getCallback<Action<bool>> (reqId, 0);
				cbReportAch (arg1 == 1);
				break;
			}
		}

		private void loginResult (int ls, Dictionary<string, object> data) {
			// OK is success. Any other value clears the current user and is still reported.
			if (ls == OK) {
				UserInfo user = new UserInfo (data);
				// A repeated login for the same id refreshes the stored info but does not call
				// loginStatus again.
				if (currentUser != null && currentUser.id.Equals (user.id)) {
					currentUser = user;
					return;
				}
				currentUser = user;
			} else {
				currentUser = null;
			}

			// initLogin must have set loginStatus before any login reply arrives.
			loginStatus (this, ls);
		}

		private void onTBGameResult (int type, int reqId, Dictionary<string, object> data) {

			// OK is success, ERROR is error and MATCH_CANCEL is cancel. Any other type calls neither
			// callback.
			switch (type) {
			case MATCH_CANCEL:
				var cb = getCallback<Action<GameLib, TBErr>> (reqId, 1);
				cb (this, TBErr.CANCEL);
				break;
			case ERROR:
				var eCb = getCallback<Action<GameLib, TBErr>> (reqId, 1);
				eCb (this, TBErr.OTHER);
				break;
			case OK:
				var cb1 = getCallback<Action<GameLib, TBGameInfo>> (reqId, 0);
				var info = new TBGameInfo (data);
				cb1 (this, info);
				break;
			}
		}

		private void onLoadGames (Dictionary<string, object> data, int type, int reqId) {

			switch (type) {
			case OK:
				var cb = getCallback<Action<GameLib, List<TBGameInfo>>> (reqId, 0);
				// A success reply with no data yields an empty list rather than null.
				if (data != null) {
					// Each entry of "m" must be a dictionary, because the foreach casts every
					// element.
					var matches = (List<object>)data ["m"];
					var convert = new List<TBGameInfo> (matches.Count);

					foreach (Dictionary<string, object> gameData in matches) {
						convert.Add (new TBGameInfo (gameData));
					}

					cb (this, convert);
				} else {
					cb (this, new List<TBGameInfo> ());
				}
				break;
			case ERROR:
				var eCb = getCallback<Action<GameLib, TBErr>> (reqId, 1);
				eCb (this, TBErr.OTHER);
				break;
			}
		}

		private void onGetPlayerInfo (Dictionary<string, object> data, int type, int reqId) {

			// Any type other than OK counts as an error here, whereas onLoadGames ignores unknown
			// types.
			switch (type) {
			case OK:
				// Each element under "u" is read as a user dictionary.
				var ids = (List<object>)data ["u"];
				var infos = new List<UserInfo> ();

				foreach (Dictionary<string, object> d in ids) {
					infos.Add (new UserInfo (d));
				}

				var cb = getCallback<Action<List<UserInfo>>> (reqId, 0);
				cb (infos);
				break;
			default:
				var eCb = getCallback<Action<GameLib, TBErr>> (reqId, 1);
				eCb (this, TBErr.OTHER);
				break;
			}
		}

		private void onTBGetGameData (Dictionary<string, object> data, int type, int reqId) {

			switch (type) {
			case OK:
				string b64 = (string)data ["d"];
				byte[] arr = null;

				if (b64 != null) {
					arr = Convert.FromBase64String (b64);
				}

				var cb = getCallback<Action<byte[]>> (reqId, 0);
				cb (arr);

				break;
			default:
				var eCb = getCallback<Action<GameLib, TBErr>> (reqId, 1);
				eCb (this, TBErr.OTHER);
				break;
			}
		}

		private void onTBSendMove (int type, int reqId, Dictionary<string, object> data) {

			switch (type) {
			case OK:
				var cb = getCallback<Action<TBGameInfo>> (reqId, 0);
				cb (new TBGameInfo (data));
				break;
			default:
				var eCb = getCallback<Action> (reqId, 1);
				eCb ();
				break;
			}

		}


		private void onTBTurnEvent (Dictionary<string, object> data, bool becameActive) {

			// Pushed turn events are dropped without building a TBGameInfo when initLogin got no
			// handler.
			if (matchUpdated == null) {
				return;
			}

			var gInf = new TBGameInfo (data);

			matchUpdated (gInf, becameActive);
		}

		private void onTBEnd (Dictionary<string, object> data) {

			if (matchEnded == null) {
				return;
			}

			var gInf = new TBGameInfo (data);

			matchEnded (gInf);
		}


		private void onTBEndMatch (int type, int reqId, Dictionary<string, object> data) {

			switch (type) {
			case OK:
				var cb = getCallback<Action<TBGameInfo>> (reqId, 0);
				cb (new TBGameInfo (data));
				break;
			default:
				var eCb = getCallback<Action> (reqId, 1);
				eCb ();
				break;
			}
		}

		private void onTBRequestMatch (Dictionary<string, object> data) {

			if (matchRequest == null) {
				return;
			}

			object ids;
			// A missing "ids" key leaves ids null, so matchRequest then receives null.
			data.TryGetValue ("ids", out ids);

			var ind = (List<object>)ids;

			matchRequest (ind);
		}

		private void onTBNudge (bool state, int reqId) {
			var cb = getCallback<Action<bool>> (reqId, 0);
			cb (state);
		}

		private void onTBRespInvite (bool isOK, int reqId, Dictionary<string, object> data) {
			if (isOK) {
				// Only a reply carrying "i" builds a TBGameInfo; otherwise success is reported
				// with null.
				if (data != null && data.ContainsKey ("i")) {
					var cb = getCallback<Action<TBGameInfo>> (reqId, 0);
					cb (new TBGameInfo (data));
				} else {
					var cb = getCallback<Action<TBGameInfo>> (reqId, 0);
					cb ((TBGameInfo)null);
				}
			} else {
				var cb = getCallback<Action> (reqId, 1);
				cb ();
			}
		}

		private void onTBRematch (bool isOK, int reqId, Dictionary<string, object> data) {

			if (isOK) {
				var cb = getCallback<Action<TBGameInfo>> (reqId, 0);
				cb (new TBGameInfo (data));
			} else {
				var cb = getCallback<Action> (reqId, 1);
				cb ();
			}

		}

		private void onTBRemoveGame (bool isOK, int reqId) {

			if (isOK) {
				var cb = getCallback<Action> (reqId, 0);
				cb ();
			} else {
				var cb = getCallback<Action> (reqId, 1);
				cb ();
			}
		}

		private void onTBQuitOut (bool isOK, int reqId) {

			if (isOK) {
				var cb = getCallback<Action> (reqId, 0);
				cb ();
			} else {
				var cb = getCallback<Action> (reqId, 1);
				cb ();
			}
		}

		private void onFriendsLoaded (bool isOK, int reqId, Dictionary<string, object> data) {
			if (isOK) {
				// A null "f" list and an empty one both produce an empty list.
				var d = (List<object>)data ["f"];

				List<String> fl;

				if (d != null && d.Count > 0) {
					fl = new List<String> (d.Count);

					// Every entry must be a string, because the foreach casts each one.
					foreach (String s in d) {
						fl.Add (s);
					}
				} else {
					fl = new List<String> ();
				}

				var cb = getCallback<Action<List<String>>> (reqId, 0);
				cb (fl);

			} else {
				var cb = getCallback<Action> (reqId, 1);
				cb ();
			}
		}

		private void onGetAchievements (int reqId, bool status, Dictionary<string, object> data) {
			// Failure passes null and success passes a list that may be empty. Both use slot 0;
			// slot 1 is never read.
			if (!status) {
				var cb = getCallback<Action<List<Achievement>>> (reqId, 0);
				cb (null);
				return;
			}

			List<Achievement> list = new List<Achievement> ();

			foreach (Dictionary<string, object> d in (List<object>)data["l"]) {
				list.Add (new Achievement (d));
			}

			var cb2 = getCallback<Action<List<Achievement>>> (reqId, 0);
			cb2 (list);
		}
	}
}
