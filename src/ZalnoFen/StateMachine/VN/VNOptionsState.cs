/*
 * Holds the player's system settings and stores each one in SaveDepot's system store under the
 * constant keys. The settings are text speed, skip-unread, high contrast and three volume levels.
 * LateInit loads the stored values into the backing fields, with defaults of 100, false, false and
 * 1, and pushes the volumes to the AudioMixer. Each setter writes to storage only when the value
 * changes. Volume setters also push the new level, converted from linear to decibels, to the
 * mixer. Enter shows the object and calls the Pull hooks, which are empty here.
 */
using System.Collections;
using ZalnoFen.Serialization;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace ZalnoFen.StateMachine.VN
{
	public class VNOptionsState : AsyncStateBehaviour, IVNOptionsState
	{
		protected const string GameTextSpeedFieldName = "game_text_speed";
		protected const string SkipUnreadTextFieldName = "skip_unread_text";
		protected const string HighContrastFieldName = "high_contrast";
		protected const string MasterVolumeFieldName = "master_volume";
		protected const string SFXVolumeFieldName = "sfx_volume";
		protected const string MusicVolumeFieldName = "music_volume";

		[SerializeField]
		protected AudioMixer mixer;

		protected int _knownTextSpeed;
		protected bool _skipUnreadText;
		protected bool _hiContrast;

		protected float _masterVolume;
		protected float _sfxVolume;
		protected float _musicVolume;

		/// <summary>
		/// Speeds below 180 pause at punctuation, so the default of 100 does.
		/// </summary>
		public virtual bool StopForPunctuation { get { return KnownTextSpeed < 180; } }
		public virtual int KnownTextSpeed { get { return _knownTextSpeed; } set 
		{
			// An equal value skips the SaveDepot write.
			if(_knownTextSpeed != value)
			{
				_knownTextSpeed = value;
				SaveDepot.Instance.SetSystem(GameTextSpeedFieldName, value);
			}
		} }
		public virtual bool SkipUnreadText { get { return _skipUnreadText; } set 
		{
			if(_skipUnreadText != value)
			{
				_skipUnreadText = value;
				SaveDepot.Instance.SetSystem(SkipUnreadTextFieldName, value);
			}
		} }
		public virtual bool HighContrastEnabled { get { return _hiContrast; } set 
		{
			if(_hiContrast != value)
			{
				_hiContrast = value;
				SaveDepot.Instance.SetSystem(HighContrastFieldName, value);
			}
		} }

		public virtual float MasterVolume { get { return _masterVolume; } set 
		{
			// Approximately stops values that differ only by float rounding from rewriting storage
			// and the mixer.
			if(!Mathf.Approximately(_masterVolume, value))
			{
				_masterVolume = value;
				SaveDepot.Instance.SetSystem(MasterVolumeFieldName, _masterVolume);
				PushMasterVolumeToMixer(_masterVolume);
			}
		} }
		public virtual float SFXVolume { get { return _sfxVolume; } set 
		{
			if(!Mathf.Approximately(_sfxVolume, value))
			{
				_sfxVolume = value;
				SaveDepot.Instance.SetSystem(SFXVolumeFieldName, _sfxVolume);
				PushSFXVolumeToMixer(_sfxVolume);
			}
		} }
		public virtual float MusicVolume { get { return _musicVolume; } set 
		{
			if(!Mathf.Approximately(_musicVolume, value))
			{
				_musicVolume = value;
				SaveDepot.Instance.SetSystem(MusicVolumeFieldName, _musicVolume);
				PushMusicVolumeToMixer(_musicVolume);
			}
		} }

		// VALUES TO OVERRIDE

		// Child classes should set these up
		protected virtual string MasterVolumeMixerProp { get { return "User_Master_Volume"; } }
		/// <summary>
		/// Names of exposed AudioMixer parameters. An override must match a parameter in the
		/// assigned mixer.
		/// </summary>
		protected virtual string SFXVolumeMixerProp { get { return "User_SFX_Volume"; } }
		protected virtual string MusicVolumeMixerProp { get { return "User_Music_Volume"; } }

		public virtual void LateInit()
		{
			GetRawValuesFromDataStore();
			PushVolumesToMixer();
		}

		public override IEnumerator Enter(IAsyncState lastState)
		{
			gameObject.SetActive(true);
			// Waits one frame after activation before updating the UI, then runs the base Enter.
			yield return null;
			PullVolumesToSlider();
			yield return base.Enter(lastState);
		}

		protected virtual void PullMasterMixerToSlider()
		{
		}
		protected virtual void PullSFXMixerToSlider()
		{
		}
		protected virtual void PullMusicMixerToSlider()
		{
		}
		protected virtual void GetRawValuesFromDataStore()
		{
			// Defaults apply when nothing is stored yet. Values go straight into the fields, so
			// the setters don't write them back.
			_knownTextSpeed = SaveDepot.Instance.GetSystem(GameTextSpeedFieldName, 100);
			_skipUnreadText = SaveDepot.Instance.GetSystem(SkipUnreadTextFieldName, false);
			_hiContrast = SaveDepot.Instance.GetSystem(HighContrastFieldName, false);

			_masterVolume = SaveDepot.Instance.GetSystem(MasterVolumeFieldName, 1f);
			_sfxVolume = SaveDepot.Instance.GetSystem(SFXVolumeFieldName, 1f);
			_musicVolume = SaveDepot.Instance.GetSystem(MusicVolumeFieldName, 1f);
		}
		protected virtual void PushVolumesToMixer()
		{
			PushMasterVolumeToMixer(_masterVolume);
			PushSFXVolumeToMixer(_sfxVolume);
			PushMusicVolumeToMixer(_musicVolume);
		}
		protected virtual void PullVolumesToSlider()
		{
			PullMasterMixerToSlider();
			PullSFXMixerToSlider();
			PullMusicMixerToSlider();
		}
		protected virtual void PushMasterVolumeToMixer(float value)
		{
			// Mixer parameters are set in decibels, so the stored linear level is converted on
			// each push.
			mixer.SetFloat(MasterVolumeMixerProp, ZalnoFenUtils.LinearToDecibel(value));
		}
		protected virtual void PushSFXVolumeToMixer(float value)
		{
			mixer.SetFloat(SFXVolumeMixerProp, ZalnoFenUtils.LinearToDecibel(value));
		}
		protected virtual void PushMusicVolumeToMixer(float value)
		{
			mixer.SetFloat(MusicVolumeMixerProp, ZalnoFenUtils.LinearToDecibel(value));
		}
	}
}
