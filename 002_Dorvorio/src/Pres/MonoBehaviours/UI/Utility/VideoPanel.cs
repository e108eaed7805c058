using System.Collections;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
  /// <summary>
  /// a panel that shows a RawImge attached to this object and plays back a video
  /// </summary>
  public class VideoPanel : MonoBehaviour
  {
    [SerializeField] private RawImage _image;
    [SerializeField] private VideoClip _videoToPlay;

    private VideoPlayer _videoPlayer;
    private VideoSource _videoSource;
    private AudioSource _audioSource;

    /// <summary>
    /// A new player and audio source are added on every enable, so enabling the panel repeatedly
    /// stacks extra components.
    /// </summary>
    private void OnEnable() { StartCoroutine(PlayVideo()); }

    private IEnumerator PlayVideo() // sets up the raw image and plays it
    {
      //Add VideoPlayer to the GameObject
      _videoPlayer = gameObject.AddComponent<VideoPlayer>();

      // Add AudioSource
      _audioSource = gameObject.AddComponent<AudioSource>();

      //Disable Play on Awake for both Video and Audio
      _videoPlayer.playOnAwake = false;
      // Audio is paused and its track disabled below; the clip plays silently.
      _audioSource.playOnAwake = false;
      _audioSource.Pause();

      //We play the assigned clip, so set VideoSource accordingly
      _videoPlayer.source = VideoSource.VideoClip;

      //Disable audio output
      _videoPlayer.audioOutputMode = VideoAudioOutputMode.None;

      //Set video To Play then prepare Audio to prevent Buffering
      _videoPlayer.aspectRatio = VideoAspectRatio.FitVertically;
      _videoPlayer.EnableAudioTrack(0, false);
      // The audio source is still bound to track 0, even though the track is disabled.
      _videoPlayer.SetTargetAudioSource(0, _audioSource);

      _videoPlayer.isLooping = true;

      _videoPlayer.clip = _videoToPlay;

      //Prepare Video
      _videoPlayer.Prepare();

      //Wait until video is prepared
      // This checks every frame until preparation has finished, so the texture is assigned
      // only once it exists.
      while (!_videoPlayer.isPrepared)
      {
        yield return null;
      }

      //Assign the Texture from Video to RawImage to be displayed
      _image.texture = _videoPlayer.texture;

      // Adjust size to match video
      _image.SetNativeSize();

      //Play Video
      _videoPlayer.Play();

      // Keeps the coroutine alive while the looping clip plays; with looping on, it ends only when
      // playback stops.
      while (_videoPlayer.isPlaying)
      {
        yield return null;
      }
    }
  }
}
