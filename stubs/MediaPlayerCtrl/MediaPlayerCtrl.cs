// Stands in for the MediaPlayerCtrl video player component (EasyMovieTexture).
using System.IO;
using UnityEngine;

/// <summary>
/// A video player that decodes nothing. Load checks the file; on the next Update the video is
/// ready, OnReady is called and it plays. The video is taken to be screen-sized, as captures are.
/// </summary>
public class MediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE
	{
		NOT_READY,
		READY,
		PLAYING,
		PAUSED,
		ERROR,
	}

	public delegate void VideoReady();

	public VideoReady OnReady;

	private MEDIAPLAYER_STATE m_state = MEDIAPLAYER_STATE.NOT_READY;
	private int m_width;
	private int m_height;
	private float m_volume = 1f;
	private int m_positionMs;

	/// <summary>
	/// Loads a "file://" URL or a plain path.
	/// </summary>
	public void Load(string url)
	{
		string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
		m_positionMs = 0;
		if (!File.Exists(path))
		{
			m_state = MEDIAPLAYER_STATE.ERROR;
			return;
		}
		m_width = Screen.width;
		m_height = Screen.height;
		m_state = MEDIAPLAYER_STATE.READY;
	}

	public void UnLoad()
	{
		m_state = MEDIAPLAYER_STATE.NOT_READY;
		m_width = m_height = 0;
	}

	private void Update()
	{
		if (m_state == MEDIAPLAYER_STATE.READY)
		{
			m_state = MEDIAPLAYER_STATE.PLAYING;
			if (OnReady != null)
			{
				OnReady();
			}
		}
	}

	public void Pause()
	{
		if (m_state == MEDIAPLAYER_STATE.PLAYING)
		{
			m_state = MEDIAPLAYER_STATE.PAUSED;
		}
	}

	public void SeekTo(int positionMs)
	{
		m_positionMs = positionMs;
	}

	public void SetVolume(float volume)
	{
		m_volume = volume;
	}

	public int GetVideoWidth()
	{
		return m_width;
	}

	public int GetVideoHeight()
	{
		return m_height;
	}

	public MEDIAPLAYER_STATE GetCurrentState()
	{
		return m_state;
	}
}
