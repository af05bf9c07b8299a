/*
 * Central audio hub. Awake reads the sounddef text resource into static BGM and SE tables that map
 * a key to a path, builds five child AudioSources routed to mixer groups, and keeps the object
 * across scene loads. The static methods reach the instance through Find, which caches the root
 * object named SoundController, so that object must exist before any playback call. Music volume
 * is bgmVolume times a master factor that SetVolume recomputes from saved settings. FixedUpdate
 * runs fades by stepping bgmVolume once per physics tick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundController : MonoBehaviour
{
	/// <summary>
	/// SetVolume overwrites this on every call with 0.25 times the saved BGM volume, so an
	/// Inspector value only lasts until the first call.
	/// </summary>
	public float MasterVolume = 1.0f; 
	/// <summary>
	/// Keys are the fourth CSV field as text, for example "3", and values are "sound/" plus the
	/// third field; Add throws if sounddef repeats a key.
	/// </summary>
	public static readonly Dictionary<string, string> BGMPath = new Dictionary<string, string>();
	public static readonly Dictionary<string, string> SEPath = new Dictionary<string, string>();

	public AudioSource Player;
	public AudioSource SePlayer;
	public AudioSource VoicePlayer;
	public AudioSource SystemSePlayer;
	public AudioSource VideoSoundPlayer;

	/// <summary>
	/// All static methods use this cached instance, and Find fills it on demand.
	/// </summary>
	private static SoundController sound = null;
	private AudioClip currentPlayBgm;

	private int currentPlayBgmNum;

	public List<UnityEngine.Audio.AudioMixerGroup> MixerGroup;

    /// <summary>
    /// Fade length in FixedUpdate ticks; zero means no fade is running, and bgmFadeCount counts the
    /// ticks elapsed.
    /// </summary>
    private int bgmFadeMax = 0;
    private int bgmFadeCount = 0;
    private bool isFadeOut = false;
    public float bgmVolume = 1.0f;
    private float bgmFade = 1.0f;

    /// <summary>
    /// Only one pending voice callback exists at a time, because PlayVoice stops the previous
    /// coroutine before starting a new one.
    /// </summary>
    private static IEnumerator VoiceAutoCoroutine;
    public static class SE { public const int SHOGI_KOMA = 40; }
    void Awake()
	{
		Debug.Log("Sound生成"); 
		// The text is split on CRLF only, and rows tagged BGM or SE need at least four comma
		// fields.
		string[] dat = Resources.Load<TextAsset>("def/sounddef").text.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
        foreach (string line in dat)
        {
            string[] sp = line.Split(',');
            // Split always returns at least one element, so every line reaches the tag check;
            // blank lines and other tags are ignored.
            if (sp.Length > 0)
            {
                if (sp[0] == "BGM")
                {
                    BGMPath.Add(sp[3], "sound/" + sp[2]);
                }
                else if (sp[0] == "SE")
                {
                    SEPath.Add(sp[3], "sound/" + sp[2]);
                }
            }
        }
        // Each source lives on a child object, so it persists along with this one; MixerGroup
        // needs at least five entries because index 4 is used.
        System.Func<string, int, AudioSource> CreateSource = (name, group) =>
        {
            GameObject g = new GameObject { transform = { parent = this.transform } };
            g.name = name;
            g.AddComponent<AudioSource>();
            AudioSource source;
            source = g.GetComponent<AudioSource>();
            source.outputAudioMixerGroup = MixerGroup[group];
            return source;
        };
        Player = CreateSource("BGMSource", 0);
        SePlayer = CreateSource("SESource", 1);
        VoicePlayer = CreateSource("VoiceSource", 2);
        // System SE shares mixer group 1 with ordinary SE but has its own source, so the two can
        // play at once without cutting each other off.
        SystemSePlayer = CreateSource("SystemSESource", 1);
        VideoSoundPlayer = CreateSource("VideoSoundSource", 4);
        DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		// Clearing the cache makes the next static call resolve the instance again through Find.
		sound = null;
    }

	void FixedUpdate()
	{
        
		// Example: FadeOut(2) sets bgmFadeMax to 10, and ticks 1 to 10 give levels 0.9 down to
		// 0.0. Tick 11 gives -0.1, which SetVolume ignores as negative, then the count exceeds the
		// max, so the fade ends and volume is forced to exactly 0. A fade-in likewise briefly
		// passes 1.1 before it is set to 1.
		if (bgmFadeMax > 0)
        {
            bgmFadeCount++;
            if (isFadeOut)
            {
                bgmFade = 1.0f - (((float)bgmFadeCount) / bgmFadeMax);
            }
            else
            {
                bgmFade = ((float)bgmFadeCount) / bgmFadeMax;
            }
            SetVolume(bgmFade);
            if (bgmFadeMax < bgmFadeCount)
            {
                bgmFadeCount = 0;
                bgmFadeMax = 0;
                if (isFadeOut)
                {
                    SetVolume(0);
                }
                else
                {
                    SetVolume(1);
                }
            }
        }
    }

	/// <summary>
	/// Moves a named source to another mixer group, and a negative group restores the default (0
	/// BGM, 1 SE, 2 Voice); any other name does nothing. Lookup goes by hierarchy path, so the root
	/// must be named SoundController.
	/// </summary>
	public void SoundEffect(string name, int effectGroup)
	{
		if (name == "BGM")
		{
			AudioSource source = GameObject.Find("SoundController/BGMSource").GetComponent<AudioSource>();
			if (effectGroup < 0)
			{
				source.outputAudioMixerGroup = MixerGroup[0];
			}
			else
		 	{
				source.outputAudioMixerGroup = MixerGroup[effectGroup];
			}
		}
		else if (name == "SE")
		{
			AudioSource source = GameObject.Find("SoundController/SESource").GetComponent<AudioSource>();
			if (effectGroup < 0)
			{
				source.outputAudioMixerGroup = MixerGroup[1];
			}
			else
			{
				source.outputAudioMixerGroup = MixerGroup[effectGroup];
			}
		}
		else if (name == "Voice")
		{
			AudioSource source = GameObject.Find("SoundController/VoiceSource").GetComponent<AudioSource>();
			if (effectGroup < 0)
			{
				source.outputAudioMixerGroup = MixerGroup[2];
			}
			else
			{
				source.outputAudioMixerGroup = MixerGroup[effectGroup];
			}
		}
	}

    /// <summary>
    /// Throws KeyNotFoundException for a number missing from BGMPath. If the same number is already
    /// playing, the call only cancels a fade and restores full volume.
    /// </summary>
    public static void PlayBGM(int bgmNum)
    {
        if (!Find())
            return;
        // Resetting both counters stops FixedUpdate from changing the volume any further.
        sound.bgmFadeCount = 0;
        sound.bgmFadeMax = 0;
        sound.currentPlayBgm = (AudioClip)Resources.Load(BGMPath[bgmNum.ToString()]);
        Debug.Log("SoundBGM" + BGMPath[bgmNum.ToString()].Split('/')[1]);
        if (sound.Player != null)
        {
            sound.Player.loop = true;
            SetVolume(1);
            if (bgmNum != sound.currentPlayBgmNum || !sound.Player.isPlaying)
            {
                sound.Player.Stop();
                sound.currentPlayBgmNum = bgmNum;
                sound.Player.clip = sound.currentPlayBgm;
                sound.Player.Play();
            }
        }
    }
    /// <summary>
    /// Always restarts from the beginning, even for the same clip; setting currentPlayBgmNum to -1
    /// makes a later PlayBGM(int) with any other number restart too.
    /// </summary>
    public static void PlayBGM(string fileName, bool loop = false)
    {
        if (!Find())
            return;
        sound.bgmFadeCount = 0;
        sound.bgmFadeMax = 0;
        sound.currentPlayBgm = (AudioClip)Resources.Load("sound/" + fileName);
        if (sound.currentPlayBgm == null)
            Debug.Log("ファイルがありません" + fileName);
        if (sound.Player != null && sound.currentPlayBgm != null)
        {
            sound.Player.loop = loop;
            SetVolume(1);
            sound.Player.Stop();
            sound.currentPlayBgmNum = -1;
            sound.Player.clip = sound.currentPlayBgm;
            sound.Player.Play();
        }
    }

    public static void StopBGM()
    {
        if (!Find())
            return;
        // Pausing leaves isPlaying false, so a following PlayBGM(int) with the same number
        // restarts the track from the start instead of skipping it.
        sound.Player.Pause();
    }

    /// <summary>
    /// time counts in units of five FixedUpdate ticks, so FadeOut(10) lasts 50 ticks, about one
    /// second at Unity's default 0.02 s step. A time of 0 starts no fade.
    /// </summary>
    public static void FadeOut(int time)
    {
        if (!Find())
            return;
        if (IsPlaying())
        {
            sound.isFadeOut = true;
            sound.bgmFadeMax = time * 5;
            sound.bgmFadeCount = 0;
        }
        else
        {
            SetVolume(1);
        }
    }
    public static void FadeIn(int time)
    {
        if (!Find())
            return;
        if (IsPlaying())
        {
            sound.isFadeOut = false;
            sound.bgmFadeMax = time * 5;
            sound.bgmFadeCount = 0;
            // The volume drops to 0 before the fade begins, so FadeIn(0) leaves the music silent.
            SetVolume(0);
        }
        else
        {
            SetVolume(1);
        }
    }
    public static bool IsPlaying()
    {
        if (!Find())
            return false;
        return sound.Player.isPlaying;
    }

    public static void PlaySE(int num)
    {
        if (!Find())
            return;
		if (sound.SePlayer != null)
        {
            // Unknown numbers are ignored here; the volume is 0.25 per step of the saved SE
            // setting.
            if (!SEPath.ContainsKey(num.ToString())) return;
            sound.SePlayer.clip = (AudioClip)Resources.Load(SEPath[num.ToString()]);
            sound.SePlayer.volume = 0.25f * SaveData.Common.SeVolume;
            sound.SePlayer.Play();
        }
    }

    public static void PlaySystemSE(int num)
    {
        if (SaveData.Common.SystemSound)
        {
            if (!Find())
                return;
            if (sound.SystemSePlayer != null)
            {
                // Unlike PlaySE there is no key check, so an unknown number throws.
                sound.SystemSePlayer.clip = (AudioClip)Resources.Load(SEPath[num.ToString()]);
                sound.SystemSePlayer.volume = 0.25f * SaveData.Common.SeVolume;
                sound.SystemSePlayer.Play();
            }
        }
    }

    //指定されたボイスファイルを再生する。ボイスが再生されない場合，コールバックをすぐに呼ぶ
    public static void PlayVoice(string fileName, string chara, System.Action callback)
    {
		// A chara that is not numeric falls back to key 18, and a missing per-character volume is
		// written into the saved settings as 2 before any early return.
		int key;
		if (!int.TryParse(chara, out key))
			key = 18;
		SaveData.CommonData cData = SaveData.Common;
		if (!cData.VoiceVolume.ContainsKey(key))
			cData.VoiceVolume[key] = 2;

        // If no instance exists or VoicePlayer is null, the callback is never called.
        if (!Find())
            return;
        
		if (sound.VoicePlayer != null)
        {
            AudioClip clip = (AudioClip)Resources.Load("voice/" + fileName);

			if (clip == null) {
				if (callback != null) callback();
				return;
			}
            sound.VoicePlayer.clip = clip;
            // With the default setting of 2 this gives a volume of 0.5.
            sound.VoicePlayer.volume = 0.25f * cData.VoiceVolume[key];

			float length = sound.VoicePlayer.clip.length;
			//ボイス長さによって決めます！無言を避けるためにボイスがない場合はもう再生しない
			if (clip != null) {
				sound.VoicePlayer.Play();
			}

            if(clip != null && callback != null)
            {
                if(VoiceAutoCoroutine != null) {
                    Game.Mono.StopCoroutine(VoiceAutoCoroutine);
                }
				// The wait is the clip length plus 0.1 times AutoSpeed; for example, a 3 s clip
				// with AutoSpeed 5 waits 3.5 s.
				VoiceAutoCoroutine = Game.Delay(length + 0.1f*cData.AutoSpeed, callback);
                Game.Mono.StartCoroutine(VoiceAutoCoroutine);
            }
        }
    }
    public static void StopVoice()
    {
        if(!Find())
            return;
        if (sound.VoicePlayer != null)
        {
            sound.VoicePlayer.Stop();
        }
    }
    public static void StopSE()
    {
        if (!Find())
            return;
        if (sound.SePlayer != null)
        {
            sound.SePlayer.Stop();
        }
    }

    /// <summary>
    /// The default negative argument keeps the current fade level and only re-reads saved settings.
    /// Example: saved BgmVolume 2 and bgmVolume 0.5 give 0.5 × 0.5 = 0.25.
    /// </summary>
    public static void SetVolume(float value = -1)
    {
        if (!Find())
            return;
        if (value >= 0)
            sound.bgmVolume = value;
        sound.MasterVolume = 0.25f*SaveData.Common.BgmVolume;
        sound.Player.volume = sound.bgmVolume * sound.MasterVolume;
    }

	static bool Find()
	{
		if (sound != null)
			return true;
		// Only a root object named exactly SoundController is found, and a failed lookup is
		// retried on the next call.
		sound = GameObject.Find("SoundController")?.GetComponent<SoundController>();
		return sound != null;
    }

    public static AudioSource GetBGMSource()
    {
		if (!Find())
			return null;
		return sound.Player;
	}

	/// <summary>
	/// VideoPlayer2 routes movie audio to this source, and the method returns null when no instance
	/// exists.
	/// </summary>
	public static AudioSource GetVideoSource() {
		if (!Find())
			return null;
		return sound.VideoSoundPlayer;
	}
}
