/*
 * Forwards playback calls and audio-source properties to an AudioSourceProxyPort found by name,
 * using the name override when it is set and the GameObject name otherwise. Until a lookup
 * succeeds, the port is looked up again in Awake, Start, every Update and on each AudioSource
 * read. ExecuteInEditMode makes this happen in the editor as well.
 */
using NaughtyAttributes;
using UnityEngine;

namespace ZalnoFen.Audio {
	[ExecuteInEditMode]
	public class AudioSourceProxyPlug : MonoBehaviour {
        
		[SerializeField]
		protected string nameOverride;

		private AudioSourceProxyPort port;

		protected virtual void Awake() {
			this.Collect();
		}

		protected virtual void Start() {
			this.Collect();
		}

		protected virtual void Update() {
			this.Collect();
		}

		private void Collect() {
			// Unity's bool check also treats a destroyed port as missing, so a new lookup happens.
			// A live port is kept even if PortName later changes.
			if (!this.port) {
				this.port = AudioSourceProxyPort.GetByName(this.PortName);
			}
		}
        
		public virtual void Play() {
			if (this.port) {
				this.port.Play();
			}
		}

		public virtual void Stop() {
			if (this.port) {
				this.port.Stop();
			}
		}

		public virtual float Volume {
			get {
				return this.port.Volume;
			}

			set {
				this.port.Volume = value;
			}
		}

		public virtual int TimeSamples {
			get {
				return this.port.TimeSamples;
			}

			set {
				this.port.TimeSamples = value;
			}
		}

		public virtual float Time {
			get {
				return this.port.Time;
			}

			set {
				this.port.Time = value;
			}
		}

		public AudioSource AudioSource {
			get {
				this.Collect();
                
				return this.port != null ?
					this.port.AudioSource :
					null;
			}
		}
        
		protected AudioSourceProxyPort Port {
			get {
				return this.port;
			}
		}

		public virtual string PortName {
			get {
				return !string.IsNullOrEmpty(this.nameOverride) ?
					this.nameOverride :
					this.name;
			}
		}
	}
}
