using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Music with all the music songs
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class DamMusic : MonoBehaviour {
  /// <summary>
  /// The forest clip.
  /// </summary>
  public AudioClip forest;
	
  /// <summary>
  /// The forest boss clip.
  /// </summary>
  public AudioClip forestBoss;

  /// <summary>
  /// The plains clip.
  /// </summary>
  public AudioClip plains;

  /// <summary>
  /// The plains boss clip.
  /// </summary>
  public AudioClip plainsBoss;

  /// <summary>
  /// The mountains clip.
  /// </summary>
  public AudioClip mountains;

  /// <summary>
  /// The mountains boss clip.
  /// </summary>
  public AudioClip mountainsBoss;

  /// <summary>
  /// The menu clip.
  /// </summary>
  public AudioClip menu;

  /// <summary>
  /// The instance of this class (singleton)
  /// </summary>
  static DamMusic instance;
	
  /// <summary>
  /// MUSIC sound effects 
  /// </summary>
  static Dictionary<string, int> soundEffects;
	
  #region Unity event system calls
  /// <summary>
  /// Unity calls this Awake
  /// </summary>
  void Awake() {
    // The most recent Awake wins. Every static call goes through this field and throws a
    // NullReferenceException if no instance has woken yet.
    DamMusic.instance = this;

    FSoundManager.Init();
  }
  #endregion

  #region Static call to music player
  /// <summary>
  /// Play a music song.
  /// </summary>
  /// <param name="musicName">Music name.</param>
  public static void PlayMusic(string musicName) {
    DamMusic.instance.Play(musicName);
  }

  /// <summary>
  /// Play a music song with a delay.
  /// </summary>
  /// <param name="musicName">Music name.</param>
  /// <param name="delay">Delay.</param>
  public static void PlayMusic(string musicName, float delay) {
    DamMusic.instance.Play(musicName, delay);
  }

  /// <summary>
  /// Pauses the music.
  /// </summary>
  public static void PauseMusic() {
    if (DamMusic.instance.audio.isPlaying) {
      DamMusic.instance.audio.Pause();
    }
  }

  /// <summary>
  /// Resumes the music.
  /// </summary>
  public static void ResumeMusic() {
    // Resuming before any track was chosen falls back to the menu clip.
    if (DamMusic.instance.audio.clip == null) {
      DamMusic.instance.audio.clip = DamMusic.instance.menu;
    }
    if (FSoundManager.MUSIC_ENABLED) {
      DamMusic.instance.audio.Play();
    }
  }

  /// <summary>
  /// Stops the music.
  /// </summary>
  public static void StopMusic() {
    if (DamMusic.instance.audio.isPlaying) {
      DamMusic.instance.audio.Stop();
    }
  }
  #endregion

  #region Get a clip and play it
  /// <summary>
  /// Play the music specified by musicName.
  /// </summary>
  /// <param name="musicName">Music name.</param>
  void Play(string musicName) {
    AudioClip clip;

    // Names must match exactly, including case. An unknown name returns without touching the
    // current track.
    switch (musicName) {
    case "Forest":
      clip = this.forest;
      break;
    case "Forest_BOSS":
      clip = this.forestBoss;
      break;
    case "Plains":
      clip = this.plains;
      break;
    case "Plains_BOSS":
      clip = this.plainsBoss;
      break;
    case "Mountains":
      clip = this.mountains;
      break;
    case "Mountains_BOSS":
      clip = this.mountainsBoss;
      break;
    case "Menu":
      clip = this.menu;
      break;
    default:
      return;
    }

    // Asking again for the clip already playing keeps it running instead of restarting it from the
    // start.
    if (this.audio.isPlaying && clip == this.audio.clip) {
      return;
    }

    if (this.audio.isPlaying) {
      this.audio.Stop();
    }
	
    this.audio.clip = clip;
    this.audio.loop = true;

    // With music disabled the clip is still assigned and set to loop, so a later ResumeMusic plays
    // it.
    if (FSoundManager.MUSIC_ENABLED) {
      this.audio.Play();
    }
  }

  /// <summary>
  /// Play the music specified by musicName with delay.
  /// </summary>
  /// <param name="musicName">Music name.</param>
  /// <param name="delay">Delay.</param>
  void Play(string musicName, float delay) {
    // The delayed start applies to whatever clip the source holds afterwards, including when the
    // name was not recognised, unless that clip was already playing: it keeps running.
    AudioClip playing = this.audio.isPlaying ? this.audio.clip : null;
    Play(musicName);
	
    if (FSoundManager.MUSIC_ENABLED && this.audio.clip != playing) {
      this.audio.PlayDelayed(delay);
    }
  }
  #endregion
}
