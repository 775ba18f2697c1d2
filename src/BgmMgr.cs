/*
 * Plays looping background music on one AudioSource on this object, and plays one-shot effects on
 * new AudioSources added to the "Sounds" object. It also saves three on/off switches in
 * PlayerPrefs. Start reads the switches back and schedules ClearSounds every 10 seconds, which
 * destroys pooled effect sources that have stopped playing. The music source is created by
 * whichever of SetBgmOnOff, PlayWinBgMusic or PlayBattleBgMusic runs first. The Sounds root is
 * looked up by the first call to SetSoundEffectOnOff or PlayOnceSound.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

public class BgmMgr : Singleton<BgmMgr>
{
    public AudioSource _audioSrc;
    /// <summary>
    /// Effect sources keyed by their hash code, so ClearSounds can find and remove the ones that
    /// have finished.
    /// </summary>
    private Dictionary<int,AudioSource>  audioPool = new Dictionary<int, AudioSource>();
    public bool isAnnounceOn = true;

    public GameObject soundsRoot;


    public bool isBgmON;
    public bool isSoundEffectOn;

    /// <summary>
    /// Scratch list reused by ClearSounds: keys are collected first because the dictionary can't be
    /// changed while it is being enumerated.
    /// </summary>
    List<int> keys = new List<int>();

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        // A missing PlayerPrefs key defaults to 1, so each switch starts on.
        isBgmON = PlayerPrefs.GetInt("BgmOn", 1) == 1;
        isSoundEffectOn = PlayerPrefs.GetInt("SoundsEffectOn", 1) == 1;
        isAnnounceOn = PlayerPrefs.GetInt("AnnounceOn", 1) == 1;

        // First run comes 10 seconds after Start, then one every 10 seconds.
        InvokeRepeating("ClearSounds", 10f, 10f);
	}

    public void ClearSounds()
    {
        keys.Clear();

        foreach (var item in audioPool)
        {
            if (item.Value.isPlaying == false)
            {
                keys.Add(item.Key);
            }
        }
        int count = keys.Count;
        for (int i = 0; i < count; i++)
        {
            var source = audioPool[keys[i]];
            audioPool.Remove(keys[i]);
            // Destroys only the AudioSource component; the Sounds object stays.
            Destroy(source);
        }
    }

    public void SetSoundEffectOnOff(bool isOn)
    {
        if (soundsRoot == null)
        {
            soundsRoot = GameObject.Find("Sounds");
        }

        PlayerPrefs.SetInt("SoundsEffectOn", isOn ? 1 : 0);
        isSoundEffectOn = isOn;

        // Turning effects off deactivates the whole Sounds object, which silences every pooled
        // source on it at once.
        soundsRoot.gameObject.SetActive(isOn); 
    }

    public void SetBgmOnOff(bool isOn)
    {
        if (_audioSrc == null)
        {
             _audioSrc = transform.gameObject.AddComponent<AudioSource>();
            _audioSrc.loop = true;
        }
        PlayerPrefs.SetInt("BgmOn", isOn ? 1 : 0);
        isBgmON = isOn;

        // Disabling the component stops the music, but the clip stays assigned.
        _audioSrc.enabled = isOn;
    }

    public void SetAnnounceOnOff(bool isOn)
    {
        PlayerPrefs.SetInt("AnnounceOn", isOn?1:0);
    }


    public void PlayOnceSound(string path, float volume = 1f)
    {
        if (soundsRoot == null)
        {
            soundsRoot = GameObject.Find("Sounds");
        }

        // Each call adds a new AudioSource, so overlapping sounds don't cut each other off; the
        // source lives until a ClearSounds pass after it stops.
        var _sound = soundsRoot.AddComponent<AudioSource>();
        audioPool.Add(_sound.GetHashCode(), _sound);
        _sound.volume = volume;
        AudioClip clip = Resources.Load<AudioClip>(path);
        _sound.clip = clip;
        _sound.Play();
    }


    public void PlayWinBgMusic(string name,float volume = 1f)
    {
        if (_audioSrc == null)
        {
            _audioSrc = transform.gameObject.AddComponent<AudioSource>();
            _audioSrc.loop = true;
        }
        _audioSrc.volume = volume;
        // name is appended to a fixed Resources folder, so "a" loads ".../winbgm/a".
        AudioClip clip = Resources.Load<AudioClip>("SkillEffect/Sounds/bg/city/winbgm/" + name);
        _audioSrc.clip = clip;
        _audioSrc.Play();
        Debug.LogError("PlayWinBgMusic");
    }

    public void PlayBattleBgMusic(string idx,float volume = 1f)
    {
        if (_audioSrc == null)
        {
            _audioSrc = transform.gameObject.AddComponent<AudioSource>();
            _audioSrc.loop = true;
        }
        _audioSrc.volume = volume;
        _audioSrc.loop = true;
        // idx is appended after "bgm", so "2" loads the Resources path "bgm/bgm2".
        AudioClip clip = Resources.Load<AudioClip>("bgm/bgm" + idx);
        _audioSrc.clip = clip;
        _audioSrc.Play();
    }
}
