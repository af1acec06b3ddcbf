/// <summary>
/// Lists the UI screens, including StoreStars, which the trails store opens.
/// </summary>
public enum GameScreens
{
	MainHome,
	GamePlay,
	GameOver,
	Options,
	MoreGames,
	StoreTrails,
	StoreStars,
	RemoveAds,
	PauseMenu,
	Credits,
	HowToPlay,
	MultiplayerGamePlay,
	CountDown,
	SelectInput,
	MultiplayerGameOver,

	StoreTemp = 99
}
