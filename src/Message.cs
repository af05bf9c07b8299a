using UnityEngine;

/// <summary>
/// A text of the story (the message, or the speaker's name) drawn letter by letter. The delay
/// between letters is 0.02 s per step of SaveData.Common.MessageSpeed (0 draws at once); "@n"
/// breaks the line.
/// </summary>
public class Message : MonoBehaviour
{
	public Color baseColor = Color.white;
	/// <summary>
	/// The last text shown, which goes to the save slot.
	/// </summary>
	public string LastMes = "";

	TextMesh mesh;
	string text = "";
	int shown;
	float elapsed;
	float sinceDone;

	void Awake()
	{
		mesh = GetComponent<TextMesh>();
		if (mesh == null)
		{
			mesh = gameObject.AddComponent<TextMesh>();
			gameObject.AddComponent<MeshRenderer>().sortingOrder = Game.Layer;
			mesh.fontSize = 28;
			mesh.characterSize = 10;
		}
	}

	/// <summary>
	/// Shows the text, at once when immediate; returns it as it goes to the backlog.
	/// </summary>
	public string Mes(string s, bool immediate = false)
	{
		text = s.Replace("@n", "\n");
		LastMes = text;
		shown = immediate ? text.Length : 0;
		elapsed = 0;
		sinceDone = 0;
		mesh.color = baseColor;
		mesh.text = text.Substring(0, shown);
		return text + "\n";
	}

	/// <summary>
	/// Finishes the text being drawn; false when it was already complete.
	/// </summary>
	public bool Skip()
	{
		if (shown >= text.Length)
		{
			return false;
		}
		shown = text.Length;
		mesh.text = text;
		return true;
	}

	/// <summary>
	/// True while the text is still being drawn.
	/// </summary>
	public bool Check()
	{
		return shown < text.Length;
	}

	/// <summary>
	/// For auto mode: true while the text is being drawn and then for 0.5 s plus 0.5 s per step of
	/// SaveData.Common.AutoSpeed.
	/// </summary>
	public bool IsSkipping()
	{
		return Check() || sinceDone < 0.5f + 0.5f * SaveData.Common.AutoSpeed;
	}

	void Update()
	{
		if (shown >= text.Length)
		{
			sinceDone += Time.deltaTime;
			return;
		}
		elapsed += Time.deltaTime;
		float delay = 0.02f * SaveData.Common.MessageSpeed;
		while (shown < text.Length && (delay <= 0 || elapsed >= delay))
		{
			shown++;
			elapsed -= delay;
		}
		mesh.text = text.Substring(0, shown);
	}
}
