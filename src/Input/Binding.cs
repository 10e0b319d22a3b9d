/*
 * Holds one named action binding with two slots, primary and secondary, each a device type plus an
 * integer code for a key, mouse button or gamepad button. Parse reads a script token tree into
 * these slots and marks each consumed token Processed. It throws on unknown tags, attributes,
 * types or values. Generate writes the same shape back out and leaves out slots whose type is
 * None. SetBinding assigns a slot from a type-name string and a numeric code, such as the values
 * InputHandler.KeyTest reports, and routes through typed overloads into the two parallel arrays.
 */
using Microsoft.Xna.Framework.Input;
using GameFramework.Script;

using Axiom.Input;

namespace GameFramework.Input
{
	class Binding
	{
		/// <summary>
		/// Indices into the parallel type and code arrays; Generate and KeyNames loop over 0 and 1,
		/// so only these two slots exist.
		/// </summary>
		public const int Primary = 0;
		public const int Secondary = 1;

		/// <summary>
		/// Both slots start unbound; Generate skips None slots and KeyNames reports them as "NONE".
		/// </summary>
		public Binding()
		{
			type[Primary] = type[Secondary] = BindType.None;
			code[Primary] = code[Secondary] = 0;
		}

		public void Parse( ScriptToken bindingToken )
		{
			foreach( ScriptToken token in bindingToken.Children )
			{
				// The index stays -1 for the Name child, which skips the slot-parsing block below.
				int index = -1;
				// Tag names match case-insensitively through ToLower, but the text values are kept
				// as written.
				if( token.Name.ToLower().CompareTo( "name" ) == 0 )
				{
					name = token.Text;
				}
				else if( token.Name.ToLower().CompareTo( "primary" ) == 0 )
				{
					index = Primary;
				}
				else if( token.Name.ToLower().CompareTo( "secondary" ) == 0 )
				{
					index = Secondary;
				}
				else
				{
					throw new System.Exception( "'" + token.Name + "' is an unkown tag in Binding." );
				}

				if( index >= 0 )
				{
					// An empty string marks a missing attribute, and the length check below
					// rejects a slot that lacks either one; if an attribute repeats, the last one
					// wins.
					string buttonType = "";
					string buttonValue = "";
					foreach( ScriptToken attribute in token.Children )
					{
						if( attribute.Name.ToLower().CompareTo( "type" ) == 0 )
						{
							buttonType = attribute.Text;
						}
						else if( attribute.Name.ToLower().CompareTo( "value" ) == 0 )
						{
							buttonValue = attribute.Text;
						}
						else
						{
							throw new System.Exception( attribute.Name + " is an unkown attribute in Binding." );
						}
						attribute.Processed = true;
					}

					// Process the binding
					if( buttonType.Length > 0 &&
						buttonValue.Length > 0 )
					{
						// Enum.Parse ignores case here, so "space" and "Space" give the same code;
						// an unknown name throws ArgumentException, which is rewrapped below with
						// the offending value.
						try
						{
							if( buttonType.ToLower().CompareTo( "keyboard" ) == 0 )
							{
								type[index] = BindType.Keyboard;
								// Try and parse the key
								code[index] = (int)System.Enum.Parse( typeof( KeyCodes ), buttonValue, true );
							}
							else if( buttonType.ToLower().CompareTo( "mouse" ) == 0 )
							{
								type[index] = BindType.Mouse;
								// Try and parse the mouse
								code[index] = (int)System.Enum.Parse( typeof( MouseButtons ), buttonValue, true );
							}
							else if( buttonType.ToLower().CompareTo( "gamepad" ) == 0 )
							{
								type[index] = BindType.GamePad;
								// Try and parse the Buttons
								code[index] = (int)System.Enum.Parse( typeof( GamepadButtons ), buttonValue, true );
							}
							else if( buttonType.ToLower().CompareTo( "none" ) == 0 )
							{
								// do nothing
							}
							else
							{
								// This is a plain Exception, not an ArgumentException, so it
								// passes the catch below unwrapped; the "none" branch above leaves
								// the slot as it was but still needs a non-empty value to get
								// there.
								throw new System.Exception( buttonType + " is an unkown bindtype." );
							}
						}
						catch( System.ArgumentException a )
						{
							throw new System.Exception( "Unkown attribute value '" + buttonValue + "'.", a );
						}
					}
					else
					{
						throw new System.Exception( "Bindings require both a type and a value." );
					}
				}
				token.Processed = true;
			}

			// A Binding block with no Name child fails here, after all its slots have been parsed.
			if( name.Length == 0 )
			{
				throw new System.Exception( "Binding require a Name." );
			}
		}

		/// <summary>
		/// Type text is the BindType member name, for example "Keyboard" or "GamePad", which Parse
		/// reads back through its lowercase comparison.
		/// </summary>
		public ScriptToken Generate()
		{
			ScriptToken root = new ScriptToken();
			root.Name = "Binding";

			ScriptToken nameToken = new ScriptToken();
			nameToken.Name = "Name";
			nameToken.Text = name;
			root.Children.Add( nameToken );

			ScriptToken btn = null;
			for( int i=0; i<2; i++ )
			{
				if( type[i] != BindType.None )
				{
					btn = new ScriptToken();
					if( i == Primary )
					{
						btn.Name = "Primary";
					}
					else
					{
						btn.Name = "Secondary";
					}
					ScriptToken typeTok = new ScriptToken();
					typeTok.Name = "Type";
					typeTok.Text = type[i].ToString();
					btn.Children.Add( typeTok );

					ScriptToken valTok = new ScriptToken();
					valTok.Name = "Value";
					// The value text is the enum member name, which Parse's case-insensitive
					// Enum.Parse turns back into the same code.
					if( type[i] == BindType.GamePad )
					{
						valTok.Text = ((GamepadButtons)code[i]).ToString();
					}
					else if( type[i] == BindType.Keyboard )
					{
						valTok.Text = ((KeyCodes)code[i]).ToString();
					}
					else if( type[i] == BindType.Mouse )
					{
						valTok.Text = ((MouseButtons)code[i]).ToString();
					}
					btn.Children.Add( valTok );
					root.Children.Add( btn );
				}
			}

			return root;
		}

		/// <summary>
		/// type must equal the full type name that typeof(...).ToString() gives, as KeyTest outputs
		/// it; primary false writes the Secondary slot, and any other type string throws.
		/// </summary>
		public void SetBinding( string type, int code, bool primary )
		{
			int index = primary ? Primary : Secondary;

			if( type == typeof( KeyCodes ).ToString() )
			{
				SetBinding( ( KeyCodes ) code, index );
			}
			else if( type == typeof( MouseButtons ).ToString() )
			{
				SetBinding( ( MouseButtons ) code, index );
			}
			else if( type == typeof( GamepadButtons ).ToString() )
			{
				SetBinding( ( GamepadButtons ) code, index );
			}
			else
			{
				throw new System.Exception( "Unkown type for bind." );
			}
		}

		private void SetBinding( KeyCodes _code, int _index )
		{
			SetBinding( BindType.Keyboard, (int)_code, _index );
		}

		private void SetBinding( MouseButtons _code, int _index )
		{
			SetBinding( BindType.Mouse, (int)_code, _index );
		}

		private void SetBinding( GamepadButtons _code, int _index )
		{
			SetBinding( BindType.GamePad, (int)_code, _index );
		}

		/// <summary>
		/// Every typed overload ends here; it overwrites both arrays at one index and does not
		/// check the code.
		/// </summary>
		private void SetBinding( BindType _type, int _code, int _index )
		{
			type[ _index ] = _type;
			code[ _index ] = _code;
		}

		/// <summary>
		/// Builds a fresh two-element array, index 0 primary and 1 secondary; a code with no named
		/// enum member prints as its number through Enum.ToString.
		/// </summary>
		public string[] KeyNames
		{
			get
			{
				string[] ret = {"",""};
				for( byte i=0; i<2; i++ )
				{
					switch( type[ i ] )
					{
						case BindType.GamePad:
							ret[i] = ((GamepadButtons)code[i]).ToString();
							break;
						case BindType.Keyboard:
							ret[i] = ((KeyCodes)code[i]).ToString();
							break;
						case BindType.Mouse:
							ret[i] = ((MouseButtons)code[i]).ToString();
							break;
						case BindType.None:
							ret[i] = "NONE";
							break;
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// These arrays are indexed by Primary and Secondary; InputHandler.UpdateButtons reads them
		/// directly each frame.
		/// </summary>
		public BindType[] type = new BindType[2];
		public int[] code = new int[2];
		/// <summary>
		/// Empty means unnamed; Parse rejects that, and BindingContext keys its dictionary by this
		/// value.
		/// </summary>
		public string name = "";
	}
}
