/*
 * Lays out speaker buttons on a circle and keeps each button's position in step with a stored
 * speaker angle, which the settings store holds in degrees and this control holds in radians. On
 * load it wires mouse handlers to each button, builds a default seven-speaker list when none is
 * given, pairs each speaker with its button for the current audio mask and shows only that mask's
 * buttons. Dragging turns the mouse position into a clamped angle, writes it back and, with
 * Symmetry on, mirrors it onto the partner speaker. Notify brings a changed channel angle from the
 * store into the view.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using NahimicSettingsIPCLib;
using System.Threading;

namespace ZaldeNix
{
	[TemplatePart(Name = "PART_NS3DCanvas", Type = typeof(Canvas))]
	[TemplatePart(Name = "PART_NSSpeakerRL", Type = typeof(ObnenexSettingsSpeakerButton))]
	[TemplatePart(Name = "PART_NSSpeakerFC", Type = typeof(ObnenexSettingsSpeakerButton))]
	[TemplatePart(Name = "PART_NSSpeakerFL", Type = typeof(ObnenexSettingsSpeakerButton))]
	[TemplatePart(Name = "PART_NSSpeakerFR", Type = typeof(ObnenexSettingsSpeakerButton))]
	[TemplatePart(Name = "PART_NSSpeakerSL", Type = typeof(ObnenexSettingsSpeakerButton))]
	[TemplatePart(Name = "PART_NSSpeakerSR", Type = typeof(ObnenexSettingsSpeakerButton))]
	[TemplatePart(Name = "PART_NSSpeakerRR", Type = typeof(ObnenexSettingsSpeakerButton))]
	public partial class ObnenexSettings3DSpeakers : NahimicSettingsBaseControl
	{
		//
		//	Dependency properties based on AudioChannel settings
		//

		public static readonly DependencyProperty NSAudioMaskProperty =
			DependencyProperty.Register("NSAudioMask", typeof(EAudioMask), typeof(ObnenexSettings3DSpeakers));
		/// <summary>
		/// Registered without metadata, so the default is null; the Loaded handler replaces a null
		/// list with seven default speakers.
		/// </summary>
		public static readonly DependencyProperty NSSpeakersProperty =
			DependencyProperty.Register("NSSpeakers", typeof(NSSpeakerList), typeof(ObnenexSettings3DSpeakers));
		/// <summary>
		/// Defaults to 0. The canvas is sized from this radius on load, so a radius of 0 gives a 10
		/// by 10 canvas with every button placed on its centre.
		/// </summary>
		public static readonly DependencyProperty NSSpeakersRadiusProperty =
			DependencyProperty.Register("NSSpeakersRadius", typeof(Double), typeof(ObnenexSettings3DSpeakers));
		/// <summary>
		/// Defaults to false. In that case a press only records the click time: no button becomes
		/// movable, so dragging does nothing.
		/// </summary>
		public static readonly DependencyProperty NSSpeakersDraggableProperty =
			DependencyProperty.Register("NSSpeakersDraggable", typeof(bool), typeof(ObnenexSettings3DSpeakers));
		/// <summary>
		/// Stored under the registered name MMdeviceID; the MMDeviceID wrapper below passes every
		/// assigned value on to all speakers.
		/// </summary>
		public static readonly DependencyProperty MMdeviceIDProperty =
			DependencyProperty.Register("MMdeviceID", typeof(String), typeof(ObnenexSettings3DSpeakers));

		/// <summary>
		/// Time of the last press on any button, in Environment.TickCount milliseconds. Being
		/// static, it is shared by every instance of the control, so a press on one control also
		/// feeds the click test of another.
		/// </summary>
		static int tickCount = 0;

		//
		// Mirror the dragged speaker on the opposite side
		//
		public Boolean Symmetry = false;

		/// <summary>
		/// Only sets flags. Speakers, buttons and handlers are set up later in the Loaded handler,
		/// which calls ApplyTemplate first if OnApplyTemplate has not yet run.
		/// </summary>
		public ObnenexSettings3DSpeakers()
		{
			InitializeComponent();

			// This control is accept all settings
			IsAcceptAllSettings = true;
			// Cleared so the Loaded handler knows to call ApplyTemplate; OnApplyTemplate sets it
			// back to true.
			IsTemplateApplied = false;
		}

		/// <summary>
		/// The steps run in a fixed order. The template parts must be in place before the canvas is
		/// sized, canvasCenter must be set before UpdateSpeakerAngle places any button, and each
		/// speaker must be paired with its button before its angle is drawn.
		/// </summary>
		private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
		{
			//Keep track of registered events, so that they're unregistered on unload
			SubscribeToNSetting();

			// Writing to disk is turned off while every visible speaker writes its angle back
			// through UpdateSpeakerAngle. It is turned back on in the finally block, whatever the
			// try block throws.
			s_NahimicSettings.SerializeOnWrite(false);

			IsBlind = true;


			try
			{
				if (!IsTemplateApplied)
				{
					ApplyTemplate();
				}

				// Updates Canvas size
				PART_NS3DCanvas.Height = NSSpeakersRadius * 2d + 10;
				PART_NS3DCanvas.Width = NSSpeakersRadius * 2d + 10;
				// Both button placement and the mouse angle are measured from canvasCenter. With
				// radius 100 the canvas is 210 by 210 and the centre is (105, 105), which leaves 5
				// units between the circle and each edge.
				canvasCenter = new Point(PART_NS3DCanvas.Width / 2d, PART_NS3DCanvas.Height / 2d);

				//
				// Attach a drag & drop handlers to each speaker button
				//

				//	7.1
				PART_NSSpeakerFL71.PreviewMouseMove += NSSpeaker_MouseMove;
				// Every button gets the same four handlers. Each handler finds its speaker from
				// the sender, so one set of handlers serves all eighteen buttons.
				PART_NSSpeakerFL71.Click += NSSpeaker_Click;
				PART_NSSpeakerFL71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFL71.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerFR71.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFR71.Click += NSSpeaker_Click;
				PART_NSSpeakerFR71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFR71.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerFC71.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFC71.Click += NSSpeaker_Click;
				PART_NSSpeakerFC71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFC71.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerRL71.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerRL71.Click += NSSpeaker_Click;
				PART_NSSpeakerRL71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerRL71.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerRR71.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerRR71.Click += NSSpeaker_Click;
				PART_NSSpeakerRR71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerRR71.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerSL71.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerSL71.Click += NSSpeaker_Click;
				PART_NSSpeakerSL71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerSL71.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerSR71.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerSR71.Click += NSSpeaker_Click;
				PART_NSSpeakerSR71.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerSR71.PreviewMouseUp += NSSPeaker_MouseUp;



				//	5.1
				PART_NSSpeakerFL51.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFL51.Click += NSSpeaker_Click;
				PART_NSSpeakerFL51.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFL51.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerFR51.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFR51.Click += NSSpeaker_Click;
				PART_NSSpeakerFR51.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFR51.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerFC51.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFC51.Click += NSSpeaker_Click;
				PART_NSSpeakerFC51.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFC51.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerRL51.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerRL51.Click += NSSpeaker_Click;
				PART_NSSpeakerRL51.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerRL51.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerRR51.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerRR51.Click += NSSpeaker_Click;
				PART_NSSpeakerRR51.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerRR51.PreviewMouseUp += NSSPeaker_MouseUp;



				//	4.0
				PART_NSSpeakerFL40.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFL40.Click += NSSpeaker_Click;
				PART_NSSpeakerFL40.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFL40.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerFR40.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFR40.Click += NSSpeaker_Click;
				PART_NSSpeakerFR40.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFR40.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerRL40.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerRL40.Click += NSSpeaker_Click;
				PART_NSSpeakerRL40.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerRL40.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerRR40.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerRR40.Click += NSSpeaker_Click;
				PART_NSSpeakerRR40.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerRR40.PreviewMouseUp += NSSPeaker_MouseUp;




				//	2.0
				PART_NSSpeakerFL20.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFL20.Click += NSSpeaker_Click;
				PART_NSSpeakerFL20.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFL20.PreviewMouseUp += NSSPeaker_MouseUp;

				PART_NSSpeakerFR20.PreviewMouseMove += NSSpeaker_MouseMove;
				PART_NSSpeakerFR20.Click += NSSpeaker_Click;
				PART_NSSpeakerFR20.PreviewMouseDown += NSSPeaker_MouseDown;
				PART_NSSpeakerFR20.PreviewMouseUp += NSSPeaker_MouseUp;


				//
				// Initiate the speakers if necessary
				//
				if (NSSpeakers == null)
				{
					// Only the channel setting is set on each new speaker. Its audio mask stays as
					// NSSpeaker creates it, and that mask is what getButtonFromSpeaker uses to
					// pick the button.
					NSSpeakers = new NSSpeakerList();
					NSSpeaker speaker;

					// Create the front left speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FL;
					NSSpeakers.Add(speaker);

					// Create the front right speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FR;
					NSSpeakers.Add(speaker);

					// Create the center speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FC;
					NSSpeakers.Add(speaker);

					// Create the rear left speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RL;
					NSSpeakers.Add(speaker);

					// Create the rear right speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RR;
					NSSpeakers.Add(speaker);

					// Create the side left speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_SL;
					NSSpeakers.Add(speaker);

					// Create the side right speaker
					speaker = new NSSpeaker();
					speaker.NSAudioChannelSetting = ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_SR;
					NSSpeakers.Add(speaker);
				}


				// For each speaker
				foreach (NSSpeaker speaker in NSSpeakers)
				{
					// The pairing goes both ways. The speaker keeps its button for
					// UpdateSpeakerAngle and getSpeakerFromButton, and the button keeps its
					// speaker for the mouse-move handler. getButtonFromSpeaker returns null when
					// no button matches the speaker's mask and channel.
					ObnenexSettingsSpeakerButton b = getButtonFromSpeaker(speaker);
					speaker.NSSpeakerButton = b;
					b.Speaker = speaker;

					// Check if speaker belongs to the current audio mask
					if (NSAudioMask == speaker.NSAudioMask)
					{
						// Only speakers of the current mask get the device id and a stored angle.
						// The others are hidden and otherwise left as they are.
						speaker.MMDeviceId = MMDeviceID;

						// Get the angle (in degrees)
						float angleRad = 0.0f;
						// The value read is in degrees, whatever the variable name says; for
						// example 30 becomes about 0.5236 rad in the conversion that follows.
						s_NahimicSettings.GetFloatSetting(speaker.NSAudioChannelSetting, out angleRad);
						// Convert angle to radians
						Double angle = (double)angleRad * (Math.PI / 180d);

						speaker.NSAngle = angle;
						// UpdateSpeakerAngle also writes the angle back to the store, and the
						// SerializeOnWrite(false) call above covers these writes.
						UpdateSpeakerAngle(speaker);

						b.Visibility = Visibility.Visible;
					}
					else
					{
						// A hidden button keeps its pairing, so getSpeakerFromButton and the
						// Symmetry mirroring can still reach its speaker.
						b.Visibility = Visibility.Hidden;
					}
				}
			}
			catch (System.Runtime.InteropServices.COMException) { }
			finally
			{
				// This runs after success and after a swallowed COMException. After an exception,
				// the speakers that came after the failing one keep their previous visibility and
				// position.
				s_NahimicSettings.SerializeOnWrite(true);

				IsBlind = false;
			}
		}

		/// <summary>
		/// Gives every speaker in the list the control's device id, hidden ones included. The
		/// Loaded handler and the NSAudioMask setter, by contrast, set it only on speakers of the
		/// current mask.
		/// </summary>
		private void UpdateSpeakersMMdevice()
		{
			foreach (NSSpeaker speaker in NSSpeakers)
			{
				speaker.MMDeviceId = MMDeviceID;
			}
		}

		/// <summary>
		/// Pairs with SubscribeToNSetting in the Loaded handler.
		/// </summary>
		private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeFromNSetting();
		}

		/// <summary>
		/// Finds the first speaker whose channel setting matches eSetting, reads its angle in
		/// degrees and converts the angle to radians. A setting that matches no speaker changes
		/// nothing. Because UpdateSpeakerAngle writes the angle back to the store, the equality
		/// test below keeps an unchanged value from being written again.
		/// </summary>
		public override void Notify(ENahimicSetting eSetting)
		{
			IsBlind = true;
			foreach (NSSpeaker speaker in NSSpeakers)
			{
				if (eSetting == speaker.NSAudioChannelSetting)
				{
					float angle = 0.0f;
					s_NahimicSettings.GetFloatSetting(eSetting, out angle);

					// For example, a stored 90 gives π/2, about 1.5708, which places the button on
					// the left of the circle.
					double tmpAngle = (double)angle * (Math.PI / 180d);

					// Prove the value has changed. In case of any COM issue, prevent loop.
					if (speaker.NSAngle == tmpAngle)
						break;

					speaker.NSAngle = tmpAngle;
					UpdateSpeakerAngle(speaker);
					break;
				}
			}
			IsBlind = false;
		}

		# region "Drag & Drop handlers"

		/// <summary>
		/// A press does not start a drag at once. A worker thread waits 120 ms, then on the UI
		/// thread makes the button movable only if no release came in between. A quick press and
		/// release therefore stays a click, while a held press hides the cursor and starts the
		/// speaker's looping sound. The press time is recorded on every press, draggable or not.
		/// </summary>
		void NSSPeaker_MouseDown(Object sender, MouseButtonEventArgs e)
		{
			if (NSSpeakersDraggable)
			{
				ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
				NSSpeaker speaker = getSpeakerFromButton(speakerButton);

				// IsDragging is set here, before the worker starts, and cleared on the UI thread by
				// MouseUp or Click, so a release always wins over the press.
				speakerButton.IsDragging = true;
				// The wait runs on its own thread so that the UI thread stays free to deliver the
				// release. The delegate captures the button and its speaker.
				Thread t1 = new Thread(delegate()
					{
						if(this != null)
						{
							Thread.Sleep(120);

							// Dispatcher.Invoke runs the lambda on the UI thread, where
							// IsDragging, IsMovable and Mouse.OverrideCursor can be touched, and
							// the worker blocks until the lambda has finished.
							this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)(()=>{ 
								if (speakerButton.IsDragging)
								{
									speakerButton.IsMovable = true;
									// Cursors.None hides the pointer for the whole drag; MouseUp
									// and Click restore it by clearing the override.
									Mouse.OverrideCursor = Cursors.None;

									speaker.StartLoopAudio();
								}
                        		}));
						}
				});
				t1.Start();
			}
			// Get the system clock value
			tickCount = Environment.TickCount;
		}
		/// <summary>
		/// Ends any drag, including one still waiting to start. Clearing IsDragging makes a waiting
		/// worker skip its step, and StopLoopAudio ends the sound that was started when the drag
		/// began. This runs on every release, whether or not a drag started.
		/// </summary>
		void NSSPeaker_MouseUp(Object sender, MouseButtonEventArgs e)
		{
			ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
			NSSpeaker speaker = getSpeakerFromButton(speakerButton);

			speakerButton.IsDragging = false;
			speakerButton.IsMovable = false;
			Mouse.OverrideCursor = null;
			speaker.StopLoopAudio();
		}

		/// <summary>
		/// The 400 ms limit tells a click from the release of a drag. With a press at tick 10000, a
		/// click at 10250 (250 ms) plays the speaker's sound once, while a click at 10500 (500 ms)
		/// is ignored. In both cases the event is marked handled, so it does not bubble further.
		/// </summary>
		void NSSpeaker_Click(Object sender, RoutedEventArgs e)
		{
			// To avoid a speaker to play sound after dragging.
			e.Handled = true;

			// Ignore click if the mouse button has been held down too long
			int newTickCount = Environment.TickCount;
			if ( (newTickCount - tickCount) > 400)
				return;


			ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
			NSSpeaker speaker = getSpeakerFromButton(speakerButton);
			speakerButton.IsDragging = false;
			speakerButton.IsMovable = false;
			Mouse.OverrideCursor = null;
			speaker.Play();
		}

		/// <summary>
		/// Writes the speaker's angle to the store, then places and turns its button on the circle.
		/// Angle 0 is at the top and positive angles go counter-clockwise. With radius 100 and
		/// centre (105, 105), 0 rad gives position (105, 5) and rotation 90°, while π/2 gives (5,
		/// 105) and rotation 0°. The speaker must already be paired with a button, and canvasCenter
		/// must already be set.
		/// </summary>
		void UpdateSpeakerAngle(NSSpeaker speaker)
		{
			Double speakerAngle = speaker.NSAngle;

			// Save angle to Obnenex settings
			speaker.SetSpeakerAngleSetting(speakerAngle);

			// Update speaker button position
			ObnenexSettingsSpeakerButton speakerButton = speaker.NSSpeakerButton;
			speakerAngle = -speakerAngle; // Mirror against Y axis
			speakerAngle -= Math.PI/2d; // Rotate 90 in a trigonometric way
			Double speakerAngleDeg = speakerAngle * (180 / Math.PI); // Get angle value in degree
			speakerButton.LayoutTransform = new RotateTransform(speakerAngleDeg+180, 0, 0);
			Point newSpeakerPos = new Point(canvasCenter.X + NSSpeakersRadius * Math.Cos(speakerAngle),
				canvasCenter.Y + NSSpeakersRadius * Math.Sin(speakerAngle));
			// Half the button's rendered size is subtracted so that its centre, not its corner,
			// sits on the circle. ActualWidth and ActualHeight stay 0 until the button has been
			// laid out, and until then its corner lands on the point.
			Canvas.SetLeft(speakerButton, newSpeakerPos.X - speakerButton.ActualWidth / 2);
			Canvas.SetTop(speakerButton, newSpeakerPos.Y - speakerButton.ActualHeight / 2);
			// In a Canvas, Left and Top take precedence over Right and Bottom, so these zero
			// values do not move the button.
			Canvas.SetRight(speakerButton, 0);
			Canvas.SetBottom(speakerButton, 0);
			// NSAngle is in radians; the label shows it in whole degrees, for example 0.52 rad
			// shows as 29.
			speakerButton.Content = (int)(speaker.NSAngle * (180d / Math.PI));
		}

		/// <summary>
		/// Plays every speaker in the list whose channel setting matches, whatever its mask or
		/// visibility; with the default list that is one speaker.
		/// </summary>
		void PlaySpeakerDemoSound(ENahimicSetting eAudioChannelSetting)
		{
			foreach(NSSpeaker speaker in NSSpeakers)
			{
				if(speaker.NSAudioChannelSetting == eAudioChannelSetting)
				{
					speaker.Play();
				}
			}
		}

		/// <summary>
		/// Picks the button by the speaker's audio mask first and its channel setting second. The
		/// AM_70 layout has seven buttons, AM_50 five (no side speakers), AM_40 four (no centre and
		/// no sides) and AM_20 two (front left and right). Any other mask or channel returns null.
		/// </summary>
		ObnenexSettingsSpeakerButton getButtonFromSpeaker(NSSpeaker speaker)
		{
			ObnenexSettingsSpeakerButton button = null;
			switch(speaker.NSAudioMask)
			{
				case EAudioMask.AM_70:
					switch(speaker.NSAudioChannelSetting)
					{
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FL:
							button = PART_NSSpeakerFL71;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FR:
							button = PART_NSSpeakerFR71;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FC:
							button = PART_NSSpeakerFC71;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RL:
							button = PART_NSSpeakerRL71;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RR:
							button = PART_NSSpeakerRR71;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_SL:
							button = PART_NSSpeakerSL71;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_SR:
							button = PART_NSSpeakerSR71;
							break;
					}
					break;
				case EAudioMask.AM_50:
					switch(speaker.NSAudioChannelSetting)
					{
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FL:
							button = PART_NSSpeakerFL51;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FR:
							button = PART_NSSpeakerFR51;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FC:
							button = PART_NSSpeakerFC51;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RL:
							button = PART_NSSpeakerRL51;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RR:
							button = PART_NSSpeakerRR51;
							break;
					}
					break;
				case EAudioMask.AM_40:
					switch(speaker.NSAudioChannelSetting)
					{
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FL:
							button = PART_NSSpeakerFL40;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FR:
							button = PART_NSSpeakerFR40;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RL:
							button = PART_NSSpeakerRL40;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_RR:
							button = PART_NSSpeakerRR40;
							break;
					}
					break;
				case EAudioMask.AM_20:
					switch(speaker.NSAudioChannelSetting)
					{
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FL:
							button = PART_NSSpeakerFL20;
							break;
						case ENahimicSetting.E_NS_SETTING_SPEAKER_ANGLE_FR:
							button = PART_NSSpeakerFR20;
							break;
					}
					break;
			}
			return button;
		}

		/// <summary>
		/// Searches the list by reference and returns null for a button that the Loaded handler has
		/// not paired. The mouse handlers pass the sender straight in.
		/// </summary>
		NSSpeaker getSpeakerFromButton(ObnenexSettingsSpeakerButton speakerButton)
		{
			foreach (NSSpeaker speaker in NSSpeakers)
			{
				if (speaker.NSSpeakerButton == speakerButton)
				{
					return speaker;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first speaker with the given channel setting, or null when none matches;
		/// with the default list there is at most one.
		/// </summary>
		NSSpeaker getSpeakerFromSetting(ENahimicSetting eAudioChannelSetting)
		{
			foreach (NSSpeaker speaker in NSSpeakers)
			{
				if (speaker.NSAudioChannelSetting == eAudioChannelSetting)
				{
					return speaker;
				}
			}
			return null;

		}

		/// <summary>
		/// Does nothing until the delayed press in NSSPeaker_MouseDown has set IsMovable. Each move
		/// turns the mouse position into an angle, clamps it to the speaker's own range, then
		/// stores and draws it through UpdateSpeakerAngle, so every move is written to the store.
		/// </summary>
		void NSSpeaker_MouseMove(Object sender, MouseEventArgs e)
		{
			ObnenexSettingsSpeakerButton speakerButton = (ObnenexSettingsSpeakerButton)sender;
			if (speakerButton.IsMovable == false)
				return;
			//
			//	Get the mouse position relatively to the speakers' container center
			//
			Double mouseAngle = ComputeMouseAngle();
			// The clamp applies Min then Max. For example, a mouse angle of 2.0 with a speaker
			// range of -1.0 to 1.5 gives 1.5.
			mouseAngle = Math.Min(mouseAngle, speakerButton.Speaker.NSMaximumAngle);
			mouseAngle = Math.Max(mouseAngle, speakerButton.Speaker.NSMinimumAngle);

			//
			//	Check for a speaker drag & drop
			//
			speakerButton.Speaker.NSAngle = mouseAngle;
			UpdateSpeakerAngle(speakerButton.Speaker);

			//
			// Place the symetrical speaker
			//
			if (Symmetry)
			{
				// Since angle 0 is at the top, the mirror of an angle a is -a, a reflection across
				// the vertical axis: dragging FL71 to 0.52 rad puts FR71 at -0.52 rad. Buttons are
				// matched by Name, so renaming a part in the XAML means changing this switch too.
				// The centre buttons have no partner and are left alone.
				switch (speakerButton.Name)
				{
					case "PART_NSSpeakerFC71":
					case "PART_NSSpeakerFC51":
						break;
					case "PART_NSSpeakerFL71":
						PART_NSSpeakerFR71.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFR71.Speaker);
						break;
					case "PART_NSSpeakerFR71":
						PART_NSSpeakerFL71.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFL71.Speaker);
						break;
					case "PART_NSSpeakerRL71":
						PART_NSSpeakerRR71.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerRR71.Speaker);
						break;
					case "PART_NSSpeakerRR71":
						PART_NSSpeakerRL71.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerRL71.Speaker);
						break;
					case "PART_NSSpeakerSL71":
						PART_NSSpeakerSR71.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerSR71.Speaker);
						break;
					case "PART_NSSpeakerSR71":
						PART_NSSpeakerSL71.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerSL71.Speaker);
						break;
					case "PART_NSSpeakerFL51":
						PART_NSSpeakerFR51.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFR51.Speaker);
						break;
					case "PART_NSSpeakerFR51":
						PART_NSSpeakerFL51.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFL51.Speaker);
						break;
					case "PART_NSSpeakerRL51":
						PART_NSSpeakerRR51.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerRR51.Speaker);
						break;
					case "PART_NSSpeakerRR51":
						PART_NSSpeakerRL51.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerRL51.Speaker);
						break;
					case "PART_NSSpeakerFL40":
						PART_NSSpeakerFR40.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFR40.Speaker);
						break;
					case "PART_NSSpeakerFR40":
						PART_NSSpeakerFL40.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFL40.Speaker);
						break;
					case "PART_NSSpeakerRL40":
						PART_NSSpeakerRR40.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerRR40.Speaker);
						break;
					case "PART_NSSpeakerRR40":
						PART_NSSpeakerRL40.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerRL40.Speaker);
						break;
					case "PART_NSSpeakerFL20":
						PART_NSSpeakerFR20.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFR20.Speaker);
						break;
					case "PART_NSSpeakerFR20":
						PART_NSSpeakerFL20.Speaker.NSAngle = -mouseAngle;
						UpdateSpeakerAngle(PART_NSSpeakerFL20.Speaker);
						break;
					// Every speaker button of the four layouts is listed above.
					default:
						throw new Exception("Unknowed Speaker");
				}
			}
		}

		/// <summary>
		/// Returns the mouse angle around canvasCenter in the same convention as
		/// UpdateSpeakerAngle, between -π and π. Atan2 is given X before Y, so it measures from
		/// straight down, and adding π then wrapping moves 0 to the top. Mouse straight above the
		/// centre gives Atan2(0, negative) = π, plus π is 2π, wrapped to 0. Mouse to the left gives
		/// -π/2 + π = π/2, and to the right π/2 + π, wrapped to -π/2.
		/// </summary>
		Double ComputeMouseAngle()
		{
			Point mousePoint = Mouse.GetPosition(PART_NS3DCanvas);
			Double result = Math.Atan2(mousePoint.X - canvasCenter.X, mousePoint.Y - canvasCenter.Y);
			result += Math.PI;
			if (result > Math.PI)
			{
				result -= 2d * Math.PI;
			}
			if (result < -Math.PI)
			{
				result += 2d * Math.PI;
			}
			return result;
		}

		# endregion "Drag & Drop handlers"

		# region "NahimicSettingsBaseControl implementation"
		//
		//	TEMPLATE
		//
		Boolean IsTemplateApplied;
		/// <summary>
		/// Centre of the speaker circle in canvas coordinates, set in the Loaded handler.
		/// UpdateSpeakerAngle and ComputeMouseAngle both measure from it, so it must be set before
		/// either one runs.
		/// </summary>
		Point canvasCenter;

		/// <summary>
		/// Looks up each named part in the applied template and replaces the matching field only
		/// when a part of the right type exists; a missing or mistyped part leaves the field as it
		/// was. Setting IsTemplateApplied keeps the Loaded handler from applying the template a
		/// second time.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			IsTemplateApplied = true;

			Canvas canvasTemplate = GetTemplateChild("PART_NS3DCanvas") as Canvas;
			if (canvasTemplate != null)
			{
				PART_NS3DCanvas = canvasTemplate;
			}
			canvasTemplate = null;

			//	Speakers view
			ObnenexSettingsSpeakerButton buttonTemplate = GetTemplateChild("PART_NSSpeakerFL71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFL71 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerFR71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFR71 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerFC71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFC71 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerRL71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerRL71 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerRR71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerRR71 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerSL71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerSL71 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerSR71") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerSR71 = buttonTemplate;
			}



		    buttonTemplate = GetTemplateChild("PART_NSSpeakerFL51") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFL51 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerFR51") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFR51 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerFC51") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFC51 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerRL51") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerRL51 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerRR51") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerRR51 = buttonTemplate;
			}



		    buttonTemplate = GetTemplateChild("PART_NSSpeakerFL40") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFL40 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerFR40") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFR40 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerRL40") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerRL40 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerRR40") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerRR40 = buttonTemplate;
			}



		    buttonTemplate = GetTemplateChild("PART_NSSpeakerFL20") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFL20 = buttonTemplate;
			}

			buttonTemplate = GetTemplateChild("PART_NSSpeakerFR20") as ObnenexSettingsSpeakerButton;
			if (buttonTemplate != null)
			{
				PART_NSSpeakerFR20 = buttonTemplate;
			}
			buttonTemplate = null;
		}

		
		/// <summary>
		/// Changing the mask redraws the view: buttons of the new mask become visible and are
		/// placed from their stored angles, and the rest are hidden. This work runs only when the
		/// value is assigned through this property, because WPF bindings, styles and XAML set the
		/// dependency property directly.
		/// </summary>
		public EAudioMask NSAudioMask
		{
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults",
				MessageId = "System.Convert.ToDouble(System.Object)")]
			set
			{
				//
				//	Set the audio mask
				//
				SetValue(NSAudioMaskProperty, value);

				// For each speaker
				foreach (NSSpeaker speaker in NSSpeakers)
				{
					ObnenexSettingsSpeakerButton b = speaker.NSSpeakerButton;

					// Speakers that the Loaded handler has not yet paired with a button are
					// skipped.
					if (b == null)
						continue;
					// Check if speaker belongs to the new audio mask
					if (value == speaker.NSAudioMask)
					{
						// Make it visible
						b.Visibility = Visibility.Visible;

						speaker.MMDeviceId = MMDeviceID;

						// Get the angle (in degrees)
						float angleRad = 0.0f;
						// The value is read in degrees and converted to radians, as in the Loaded
						// handler. Here, though, the write-back in UpdateSpeakerAngle runs without
						// the SerializeOnWrite(false) batching that the Loaded handler uses.
						s_NahimicSettings.GetFloatSetting(speaker.NSAudioChannelSetting, out angleRad);
						// Convert angle to radians
						Double angle = (double)angleRad * (Math.PI / 180d);

						speaker.NSAngle = angle;
						UpdateSpeakerAngle(speaker);

					}
					else
					{
						// Make it hidden
						b.Visibility = Visibility.Hidden;
					}
				}
			}
			get
			{
				return (EAudioMask)GetValue(NSAudioMaskProperty);
			}
		}
		
		/// <summary>
		/// Dependency Property Wrapper
		/// </summary>
		public Boolean NSSpeakersDraggable { set { SetValue(NSSpeakersDraggableProperty, value); } get { return (Boolean)GetValue(NSSpeakersDraggableProperty); } }

		/// <summary>
		/// Dependency Property Wrapper
		/// </summary>
		public NSSpeakerList NSSpeakers { set{ SetValue(NSSpeakersProperty, value); } get{ return (NSSpeakerList)GetValue(NSSpeakersProperty); } }

		/// <summary>
		/// The radius is read by the Loaded handler to size the canvas and by UpdateSpeakerAngle
		/// for each placement. Changing it after loading moves buttons on their next update, but it
		/// neither resizes the canvas nor moves canvasCenter.
		/// </summary>
		public Double NSSpeakersRadius { set { SetValue(NSSpeakersRadiusProperty, value); } get { return (Double)GetValue(NSSpeakersRadiusProperty); } }

		/// <summary>
		/// Dependency Property Wrapper
		/// </summary>
		public String MMDeviceID
		{
			// Each assignment copies the id onto every speaker through UpdateSpeakersMMdevice,
			// which walks NSSpeakers, so the list must not be null when the id is assigned.
			set
			{
				SetValue(MMdeviceIDProperty, value);
				UpdateSpeakersMMdevice();
			}
			get { return (String)GetValue(MMdeviceIDProperty); }
		}
		# endregion
	}
}
