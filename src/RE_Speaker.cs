/*
 * Holds a line of text and speaks it through a SAPI SpVoice, tracking a play state that outside
 * code sets and polls. Speak stores the text, NewAction or Play sets Playing, and the next Update
 * that finds text while Playing hands it to the voice asynchronously and clears it. Once the voice
 * reports done while still Playing, Update switches to Wating, and GetPlayState counts how many
 * polls have seen that state.
 */
using System;
using Microsoft.Robotics.Simulation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Dss.Core.Attributes;
using System.ComponentModel;
using Microsoft.Xna.Framework.Input;
using SpeechLib;

namespace CS.Rescue.Lib {
	[DataContract]
	[Editor(typeof(GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
	public class RE_Speaker : VisualEntity
	{
		[DataMember]
		public string nickname
		{
			get
			{
				return _nickname;
			}

			set
			{
				_nickname = value;
			}
		}
		private string _nickname;

		private int _MyActionID = -1;
		private PlayState play_state = PlayState.Stop;
		public int WaitCount = 0;
		public override string ToString()
		{
			if (this._nickname != null)
				return this._nickname;
			else
				if (this.EntityState.Name != null)
					return this.EntityState.Name;
				else
					return base.ToString();
		}

		public int MyActionID 
		{
			get { return _MyActionID; }
		}

		/// <summary>
		/// Each call while Wating adds one to WaitCount and returns it through wait_count; any
		/// other state resets it to 0, so three polls after speech ends give 1, 2 and 3.
		/// </summary>
		public PlayState GetPlayState(ref int wait_count)
		{
			if (this.play_state == PlayState.Wating)
			{
				this.WaitCount++;
			}
			else
				this.WaitCount = 0;
			wait_count = this.WaitCount;
			return this.play_state;
		}
		

		public void NewAction(int ActionID)
		{
			this.play_state = PlayState.Playing;
			_MyActionID = ActionID;
		}

		public void Stop()
		{
			this._Text = string.Empty;
			this.play_state = PlayState.Stop;
		}
		public void Pause()
		{
			this.play_state = PlayState.Pause;
		}
		/// <summary>
		/// Sets the same state as Stop, but the queued text is kept.
		/// </summary>
		public void Start()
		{
			this.play_state = PlayState.Stop;
		}
		public void Play()
		{
			this.play_state = PlayState.Playing;
		}

		public string Text 
		{
			get { return _Text; }
			set { this._Text = value; }
		}
		public void Speak(int person, string text)
		{
			// A person outside 0 to 2 becomes 0; null or empty text leaves the previous text and
			// person unchanged.
			if (person < 0 || person > 2)
				person = 0;
			if (text == null || text == string.Empty)
				return;
			this._Person = person;
			this._Text = text;
		}

		private string _Text = string.Empty;

		private int _Person;
		SpeechLib.SpVoice Voice = new SpeechLib.SpVoice();
		 /// <summary>
		/// Constructor
		/// </summary>
		public RE_Speaker()
		{
		}

		/// <summary>
		/// Initialize the entity.
		/// </summary>
		/// <param name="device"></param>
		/// <param name="physicsEngine"></param>
		public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
		{
			try
			{
				base.Initialize(device, physicsEngine);
			}
			catch (Exception ex)
			{
				// A failed initialization is recorded on the entity instead of being thrown.
				HasBeenInitialized = false;
				InitError = ex.ToString();
			}
		}

		/// <summary>
		/// Called whenever motion updates are available (alerts observers of the state of this entity for up to last 30 milliseconds).
		/// </summary>
		/// <param name="update"></param>
		public override void Update(FrameUpdate update)
		{
			
			try
			{
				if (_Text != null && _Text != string.Empty && this.play_state == PlayState.Playing)
				{
					// The first installed voice is selected for each utterance; any failure here
					// is ignored and the text stays queued.
					Voice.Voice = Voice.GetVoices(string.Empty, string.Empty).Item(0);
					Voice.Speak(this._Text, SpeechLib.SpeechVoiceSpeakFlags.SVSFlagsAsync);
					this._Text = string.Empty;
				}

			}
			catch
			{ }
			// When the voice reports it is done while Playing, the state becomes Wating, which
			// GetPlayState counts; Stop and Pause are kept.
			if (this.play_state == PlayState.Playing && this.Voice.Status.RunningState == SpeechRunState.SRSEDone)
			{
				this.play_state = PlayState.Wating;
			}
			base.Update(update);
		}
	}
}
