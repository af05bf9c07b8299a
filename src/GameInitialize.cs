/// <summary>
/// Fixed settings of the game: image names, flag numbers, sound numbers and the scripts that the
/// menus start. The numbers agree with the shipped data under Resources.
/// </summary>
public static class GameInitialize
{
	public const string PS4BackKeyImageOff = "b01_off";
	public const string PS4BackKeyImageOn = "b01_on";

	/* グローバルフラグ番号 */
	public const int SecretScriptFlag = 9001;
	public const int HorrorFlag = 9002;
	public const int EffectCutFlag = 9003;

	/* 音量をまとめて変えるキャラクター */
	public static readonly int[] AllCharaVoiceNum = { 1, 2, 3 };

	/* タッチ時のシステムSE（def/sounddef） */
	public const int SystemSe = 39;

	/* ゲーム開始 */
	public const string StartScript = "scenario";
	public const string StartLabel = "放学后";

	/* エンディングリストからの再生 */
	public const string EndlistScript = "endlist";
	public const string EndingLicense = "本游戏的全部内容受著作权法保护";

	/* 全開放 */
	public const string AllUnlockScript = "unlock";
	public const string AllUnlockLabel = "unlock_all";
}
