/*
 * A process-wide singleton that owns a Win32 input reader and up to four players' bindings and
 * control states. Construction sets up the reader and parses "Bindings.xml", whose PlayerBindings
 * elements register themselves in BindsArray during parsing; it then builds one Controls object
 * per bound player. Each Update captures input once. For every bound player it then resets the
 * controls, sets button bits from the requested contexts plus "GeneralContext", and copies the
 * mouse data. It also derives yaw, pitch and movement from keys, the mouse and that player's
 * gamepad. KeyTest reports the first pressed input in the form SetBinding accepts, and Generate
 * writes the current bindings to a script file.
 */
using System;
using System.Collections.Generic;
using Axiom.Input;
using Axiom.Graphics;
using Axiom.Platforms.Win32;
using Microsoft.Xna.Framework.Input;

namespace GameFramework.Input
{
	class InputHandler
	{
		/// <summary>
		/// Set by the first constructor; later instances skip all setup and keep a null reader.
		/// </summary>
		private static InputHandler instance;

		private Win32InputReader m_reader;

		/// <summary>
		/// The slot index 0-3 comes from the names player1 to player4; null marks an absent player,
		/// which Update skips, and m_controls[i] is created only where m_binds[i] is non-null.
		/// </summary>
		private PlayerBindings[] m_binds = new PlayerBindings[4];
		private Controls[] m_controls = new Controls[4];

		internal InputHandler( RenderWindow window )
		{
			if( instance == null )
			{
				instance = this;
				m_reader = new Win32InputReader();
				m_reader.Initialize( window, true, true, false, true );
				// Keyboard and mouse are read by polling after Capture, not through events.
				m_reader.UseKeyboardEvents = false;
				m_reader.UseMouseEvents = false;

				for( int i=0; i<m_binds.Length; i++ )
				{
					m_binds[i] = null;
					m_controls[i] = null;
				}

				// This must run after instance is assigned, because parsing calls
				// PlayerBindings.Parse, which writes into InputHandler.Instance.BindsArray.
				UpdateInputBindings();
			}
		}

		public static InputHandler Instance
		{
			get
			{
				return instance;
			}
		}

		/// <summary>
		/// After this the reader is null, so Update and KeyTest must not be called again.
		/// </summary>
		public void Dispose()
		{
			m_reader.Dispose();
			m_reader = null;
		}

		public void Update( string context )
		{
			string[] contexts = { context };
			Update( contexts );
		}

		/// <summary>
		/// Contexts are handled in the given order; "TextContext" collects typed text, and every
		/// other name must exist for every bound player or the PlayerBindings indexer throws.
		/// </summary>
		public void Update( params string[] context )
		{
			// Read input
			try
			{
				// A disposed reader asks the Axiom root to stop rendering, and the rest of this
				// frame still runs with the existing state.
				m_reader.Capture();
			}
			catch( ObjectDisposedException )
			{
				Axiom.Core.Root.Instance.QueueEndRendering();
			}

			for( int i=0; i<m_binds.Length; i++ )
			{
				if( m_binds[i] != null )
				{
					// Deal with all the non-virtual keys and convert them to virtual keys
					m_controls[i].Reset();

						
					// UpdateButtons only ORs bits into CurrentButtons and never clears them, so
					// whatever the Reset call above leaves in place carries into this frame.
					foreach( string c in context )
					{
						if( c.CompareTo( "TextContext" ) == 0 )
						{
							UpdateText( i );
						}
						else
						{
							UpdateButtons( c, i );
						}
					}

					
					// GeneralContext is read for every player on every frame, whatever contexts
					// were requested, so each player's bindings must define it.
					UpdateButtons( "GeneralContext", i );

					// Update mouse position and frame departure
					m_controls[i].MouseAbsX = m_reader.AbsoluteMouseX;
					m_controls[i].MouseAbsY = m_reader.AbsoluteMouseY;
					m_controls[i].MouseAbsZ = m_reader.AbsoluteMouseZ;
					m_controls[i].MouseRelX = m_reader.RelativeMouseX;
					m_controls[i].MouseRelY = m_reader.RelativeMouseY;
					m_controls[i].MouseRelZ = m_reader.RelativeMouseZ;

					// Update the look and movement
					m_controls[i].ResetMovement();

					// Keyboard and mouse drive only player 0; the other players get look and
					// movement from their gamepad alone.
					if( i == 0 )
					{
						// The mouse delta is scaled by Sensitivity and flipped by the Invert
						// flags; for example, Sensitivity 0.1 and RelX 30 add 3 to yaw, or
						// subtract 3 with InvertX.
						m_controls[i].Yaw += m_controls[i].Sensitivity * m_controls[i].MouseRelX * (m_controls[i].InvertX ? -1 : 1);
						m_controls[i].Pitch += m_controls[i].Sensitivity * m_controls[i].MouseRelY * (m_controls[i].InvertY ? -1 : 1);

						// Check values
						m_controls[i].Pitch = m_controls[i].Pitch < -89 ? -89 : 
							m_controls[i].Pitch > 89 ? 89 : m_controls[i].Pitch;

						// Pitch is now within -89 to 89, so 95 becomes 89; if both strafe keys are
						// held StrafeLeft wins, and Forward likewise beats Back.
						if( m_controls[i].Pressed( "StrafeLeft" ) )
						{
							m_controls[i].StrafeMovement = -1.0f;
						}
						else if( m_controls[i].Pressed( "StrafeRight" ) )
						{
							m_controls[i].StrafeMovement = 1.0f;
						}
						if( m_controls[i].Pressed( "Forward" ) )
						{
							m_controls[i].ForwardMovement = 1.0f;
						}
						else if( m_controls[i].Pressed( "Back" ) )
						{
							m_controls[i].ForwardMovement = -1.0f;
						}
					}

					// Check controller, there is no harm in additional controllers here
					GamePadState state = ControllerState( i );
					// Stick values add to the key values, so a key plus a full stick on one axis
					// can reach 2.
					if( state.IsConnected )
					{
						m_controls[i].StrafeMovement += state.ThumbSticks.Left.X;
						m_controls[i].ForwardMovement += state.ThumbSticks.Left.Y;

						// Right-stick values are scaled by 20 and Sensitivity; pitch is subtracted
						// here but added for the mouse, so a positive stick Y moves pitch the
						// opposite way from a positive mouse Y delta.
						m_controls[i].Yaw += m_controls[i].Sensitivity * state.ThumbSticks.Right.X * 20 * (m_controls[i].InvertX ? -1 : 1);
						m_controls[i].Pitch -= m_controls[i].Sensitivity * state.ThumbSticks.Right.Y * 20 * (m_controls[i].InvertY ? -1 : 1);

						// Check values
						m_controls[i].Pitch = m_controls[i].Pitch < -89 ? -89 : 
							m_controls[i].Pitch > 89 ? 89 : m_controls[i].Pitch;
					}

					
					// Scaling happens only when both axes are nonzero: forward 1 and strafe 1 give
					// a magnitude of about 1.414, so each becomes about 0.707. A single axis at 2
					// stays 2.
					if( Math.Abs( m_controls[i].ForwardMovement ) > 0 &&
						Math.Abs( m_controls[i].StrafeMovement ) > 0 )
					{
						float dMag = ( float )Math.Sqrt( m_controls[i].ForwardMovement * m_controls[i].ForwardMovement + 
							m_controls[i].StrafeMovement * m_controls[i].StrafeMovement );

						if( dMag > 1 )
						{
							float scale = 1 / dMag;
							m_controls[i].ForwardMovement *= scale;
							m_controls[i].StrafeMovement *= scale;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only non-null player bindings are written; the result is whatever ScriptManager.Generate
		/// returns.
		/// </summary>
		public bool Generate( string filename )
		{
			List<GameFramework.Script.ScriptElement> elements = new List<GameFramework.Script.ScriptElement>();
			foreach( PlayerBindings pB in m_binds )
			{
				if( pB != null )
				{
					elements.Add( pB );
				}
			}
			return Script.ScriptManager.Instance.Generate( elements, filename );
		}

		/// <summary>
		/// Captures input itself and returns on the first hit, checking keyboard keys in enum
		/// order, then mouse buttons, then pad one's buttons in the chain below; type is the full
		/// enum type name that Binding.SetBinding expects.
		/// </summary>
		public bool KeyTest( out string type, out string value, out int code )
		{
			m_reader.Capture();

			type = value = "";
			code = 0;
		
			// Keyboard
			foreach( KeyCodes kC in Enum.GetValues( typeof( KeyCodes ) ) )
			{
				if( m_reader.IsKeyPressed( kC ) )
				{
					type = typeof( KeyCodes ).ToString();
					value = kC.ToString();
					code = ( int )kC;
					return true;
				}
			}

			// mouse
			foreach( MouseButtons kC in Enum.GetValues( typeof( MouseButtons ) ) )
			{
				if( m_reader.IsMousePressed( kC ) )
				{
					type = typeof( MouseButtons ).ToString();
					value = kC.ToString();
					code = ( int )kC;
					return true;
				}
			}

			// gamepad
			GamePadState state = ControllerState( 0 );
			// Only controller one is tested here.
			if( state.IsConnected )
			{
				type = typeof( GamepadButtons ).ToString();

				if( state.Buttons.A == ButtonState.Pressed )
				{
					value = GamepadButtons.A.ToString();
					code = ( int )GamepadButtons.A;
				}
				else if( state.Buttons.B == ButtonState.Pressed )
				{
					value = GamepadButtons.B.ToString();
					code = ( int )GamepadButtons.B;
				}
				else if( state.Buttons.Back == ButtonState.Pressed )
				{
					value = GamepadButtons.Back.ToString();
					code = ( int )GamepadButtons.Back;
				}
				else if( state.Buttons.LeftShoulder == ButtonState.Pressed )
				{
					value = GamepadButtons.LeftShoulder.ToString();
					code = ( int )GamepadButtons.LeftShoulder;
				}
				else if( state.Buttons.LeftStick == ButtonState.Pressed )
				{
					value = GamepadButtons.LeftStick.ToString();
					code = ( int )GamepadButtons.LeftStick;
				}
				else if( state.Buttons.RightShoulder == ButtonState.Pressed )
				{
					value = GamepadButtons.RightShoulder.ToString();
					code = ( int )GamepadButtons.RightShoulder;
				}
				else if( state.Buttons.RightStick == ButtonState.Pressed )
				{
					value = GamepadButtons.RightStick.ToString();
					code = ( int )GamepadButtons.RightStick;
				}
				else if( state.Buttons.Start == ButtonState.Pressed )
				{
					value = GamepadButtons.Start.ToString();
					code = ( int )GamepadButtons.Start;
				}
				else if( state.Buttons.X == ButtonState.Pressed )
				{
					value = GamepadButtons.X.ToString();
					code = ( int )GamepadButtons.X;
				}
				else if( state.Buttons.Y == ButtonState.Pressed )
				{
					value = GamepadButtons.Y.ToString();
					code = ( int )GamepadButtons.Y;
				}
				else if( state.DPad.Down == ButtonState.Pressed )
				{
					value = GamepadButtons.Down.ToString();
					code = ( int )GamepadButtons.Down;
				}
				else if( state.DPad.Up == ButtonState.Pressed )
				{
					value = GamepadButtons.Up.ToString();
					code = ( int )GamepadButtons.Up;
				}
				else if( state.DPad.Left == ButtonState.Pressed )
				{
					value = GamepadButtons.Left.ToString();
					code = ( int )GamepadButtons.Left;
				}
				else if( state.DPad.Right == ButtonState.Pressed )
				{
					value = GamepadButtons.Right.ToString();
					code = ( int )GamepadButtons.Right;
				}
				else if( state.Triggers.Right > 0.0f )
				{
					// Any trigger value above 0 counts as a press, the same rule UpdateButtons
					// uses.
					value = GamepadButtons.RightTrigger.ToString();
					code = ( int )GamepadButtons.RightTrigger;
				}
				else if( state.Triggers.Left > 0.0f )
				{
					value = GamepadButtons.LeftTrigger.ToString();
					code = ( int )GamepadButtons.LeftTrigger;
				}
				else
				{
					// Clearing type makes the check below report that no input was found.
					type = "";
				}

				if( type.Length > 0 )
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Returns the live array, which PlayerBindings.Parse writes into directly.
		/// </summary>
		public PlayerBindings[] BindsArray
		{
			get
			{
				return m_binds;
			}
		}

		public Controls[] ControlsArray
		{
			get
			{
				return m_controls;
			}
		}

		// directional input is applied to player 1
		public Controls Controls
		{
			set
			{
				m_controls[0] = value;
			}
			get
			{
				return m_controls[0];	
			}
		}

		/// <summary>
		/// Maps slot 0-3 to XNA PlayerIndex One to Four; any other index returns a default state
		/// whose IsConnected is false.
		/// </summary>
		private GamePadState ControllerState( int index )
		{
			GamePadState ret = new GamePadState();
			switch( index )
			{
				case 0:
					ret = GamePad.GetState( Microsoft.Xna.Framework.PlayerIndex.One );
					break;
				case 1:
					ret = GamePad.GetState( Microsoft.Xna.Framework.PlayerIndex.Two );
					break;
				case 2:
					ret = GamePad.GetState( Microsoft.Xna.Framework.PlayerIndex.Three );
					break;
				case 3:
					ret = GamePad.GetState( Microsoft.Xna.Framework.PlayerIndex.Four );
					break;
			}
			return ret;
		}

		private void UpdateButtons( string contextName, int index )
		{
			// Throws if this player lacks the context; the gamepad is queried again for each
			// gamepad-bound slot of each button.
			BindingContext bc = m_binds[index][contextName];
			foreach( string button in bc.GetButtons() )
			{
				// Use overrides for the dictionary
				Binding b = bc[button];
				for( int i=0; i<2; i++ )
				{
					bool validTest = false;
					// KeyCodes type
					if( b.type[i] == BindType.Keyboard )
					{
						validTest = m_reader.IsKeyPressed( ( KeyCodes )b.code[i] );
					}
					// MouseButtons type
					else if( b.type[i] == BindType.Mouse )
					{
						validTest = m_reader.IsMousePressed( ( MouseButtons )b.code[i] );
					}
					// GamepadButtons type
					else if( b.type[i] == BindType.GamePad )
					{
						ButtonState buttonState = ButtonState.Released;
						GamePadState state = ControllerState( index );
						if( state.IsConnected )
						{
							switch( ( GamepadButtons )b.code[i] )
							{
								case GamepadButtons.A:
									buttonState = state.Buttons.A;
									break;
								case GamepadButtons.B:
									buttonState = state.Buttons.B;
									break;
								case GamepadButtons.Back:
									buttonState = state.Buttons.Back;
									break;
								case GamepadButtons.LeftShoulder:
									buttonState = state.Buttons.LeftShoulder;
									break;
								case GamepadButtons.LeftStick:
									buttonState = state.Buttons.LeftStick;
									break;
								case GamepadButtons.RightShoulder:
									buttonState = state.Buttons.RightShoulder;
									break;
								case GamepadButtons.RightStick:
									buttonState = state.Buttons.RightStick;
									break;
								case GamepadButtons.Start:
									buttonState = state.Buttons.Start;
									break;
								case GamepadButtons.X:
									buttonState = state.Buttons.X;
									break;
								case GamepadButtons.Y:
									buttonState = state.Buttons.Y;
									break;
								case GamepadButtons.Down:
									buttonState = state.DPad.Down;
									break;
								case GamepadButtons.Up:
									buttonState = state.DPad.Up;
									break;
								case GamepadButtons.Left:
									buttonState = state.DPad.Left;
									break;
								case GamepadButtons.Right:
									buttonState = state.DPad.Right;
									break;
								case GamepadButtons.RightTrigger:
									if( state.Triggers.Right > 0 )
									{
										buttonState = ButtonState.Pressed;
									}
									break;
								case GamepadButtons.LeftTrigger:
									if( state.Triggers.Left > 0 )
									{
										buttonState = ButtonState.Pressed;
									}
									break;
							}
						}
						if( buttonState == ButtonState.Pressed )
						{
							validTest = true;
						}
					}

					if( validTest )
					{
						// ORs in the value Controls holds for this button name, which
						// AddButtonBits registered at load; a press on either slot is enough.
						m_controls[index].CurrentButtons |= m_controls[index][button];
					}
				}
			}
		}

		/// <summary>
		/// Shift or CapsLock selects shifted characters, and Shift is then recorded in
		/// CurrentTextCodes; each call appends a character for every key reported pressed, so a key
		/// reported over several frames adds its character each time.
		/// </summary>
		private void UpdateText( int index )
		{
			ModifierKeys keys = ModifierKeys.None;
			if( m_reader.IsKeyPressed( KeyCodes.Shift ) ||
				m_reader.IsKeyPressed( KeyCodes.CapsLock ) ||
				m_reader.IsKeyPressed( KeyCodes.ShiftLeft ) ||
				m_reader.IsKeyPressed( KeyCodes.ShiftRight ) )
			{
				keys = ModifierKeys.Shift;
				m_controls[index].CurrentTextCodes.Add( KeyCodes.Shift );
			}
					
			if( m_reader.IsKeyPressed( KeyCodes.Space) )
			{
				m_controls[index].CurrentTextCodes.Add( KeyCodes.Space );
				m_controls[index].CurrentText += " ";
			}

			// directly map the key to its alphabetical equilevent
			for( int key = (int)KeyCodes.A; key <= (int)KeyCodes.Period; key++ )
			{
				// Walks KeyCodes by integer value from A to Period, so every code in that numeric
				// range is tested and passed to GetKeyChar with the shift state.
				if( m_reader.IsKeyPressed( ( KeyCodes )key ) )
				{ 
					m_controls[index].CurrentText += (char)InputReader.GetKeyChar( (KeyCodes)key, keys );
					m_controls[index].CurrentTextCodes.Add( (KeyCodes)key );
				}
			}
					
			// test numpad for numbers from gamepads and such
			for( int key = (int)KeyCodes.NumPad0; key <= (int)KeyCodes.NumLock; key++ )
			{
				if( m_reader.IsKeyPressed( ( KeyCodes )key ) )
				{
					m_controls[index].CurrentText += (char)InputReader.GetKeyChar( (KeyCodes)key, keys );
					m_controls[index].CurrentTextCodes.Add( (KeyCodes)key );
				}
			}
		}

		/// <summary>
		/// A Controls object is created once per bound player and reused on reload, with its button
		/// bits rebuilt from the names in all contexts; a name that appears in several contexts is
		/// passed to AddButtonBits each time.
		/// </summary>
		private void UpdateInputBindings()
		{
			// Load the XML file to bind inputs from the controller to game actions
			GameFramework.Script.ScriptManager.Instance.Parse( "Bindings.xml" );
			for( int i=0; i<m_binds.Length; i++ )
			{
				if( m_binds[i] != null )
				{
					if( m_controls[i] == null )
					{
						m_controls[i] = new Controls();
					}
					else
					{
						m_controls[i].ResetButtonBits();
					}

					// iterate over the buttons of the binding and store the 
					// values as bitwise numbers for input checking
					foreach( BindingContext context in m_binds[i].GetContexts() )
					{
						foreach( string button in context.GetButtons() )
						{
							m_controls[i].AddButtonBits( button );
						}
					}
				}
			}
		}
	}
}
