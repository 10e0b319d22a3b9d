/*
 * A script element holding one player's bindings: a name from player1 to player4 and a set of
 * named BindingContexts. Parse fills the contexts and then stores itself in the InputHandler's
 * BindsArray slot for that name. InputHandler.Instance must therefore already exist, and a later
 * element with the same player name replaces an earlier one. Generate writes the element out under
 * its full type name, followed by each context's output.
 */
using System.Collections.Generic;
using GameFramework.Script;

namespace GameFramework.Input
{
	class PlayerBindings : ScriptElement
	{
		public PlayerBindings()
		{
		}

		public override void Parse( ScriptToken tokens )
		{
			foreach( ScriptToken token in tokens.Children )
			{
				if( token.Name.ToLower().CompareTo( "name" ) == 0 )
				{
					m_name = token.Text;
				}
				else if( token.Name.ToLower().CompareTo( "bindingcontext" ) == 0 )
				{
					BindingContext context = new BindingContext();
					context.Parse( token );
					// Two contexts with the same name make Dictionary.Add throw an unwrapped
					// ArgumentException.
					m_context.Add( context.ContextName, context );
				}
				else
				{
					throw new System.Exception( "'" + token.Name + "' is an unkown tag in PlayerBindings." );
				}
				token.Processed = true;
			}

			if( m_name.Length == 0 )
			{
				throw new System.Exception( "PlayerBindings require a Name." );
			}
			else
			{
				int nameIndex = 0;

				// The comparison ignores case, so "Player2" maps to slot 1.
				if( m_name.ToLower().CompareTo( "player1" ) == 0 )
				{
					nameIndex = 0;
				}
				else if( m_name.ToLower().CompareTo( "player2" ) == 0 )
				{
					nameIndex = 1;
				}
				else if( m_name.ToLower().CompareTo( "player3" ) == 0 )
				{
					nameIndex = 2;
				}
				else if( m_name.ToLower().CompareTo( "player4" ) == 0 )
				{
					nameIndex = 3;
				}
				else
				{
					throw new System.Exception( "'" + m_name + "' is an undefined player name." );
				}

				// update the binding
				InputHandler.Instance.BindsArray[ nameIndex ] = this;
			}
		}


		public override ScriptToken Generate()
		{
			// Generate the output token
			ScriptToken root = new ScriptToken();
			// The root tag is the fully qualified class name, unlike the short tags of the nested
			// tokens.
			root.Name = "GameFramework.Input.PlayerBindings";

			ScriptToken nameToken = new ScriptToken();
			nameToken.Name = "Name";
			nameToken.Text = m_name;
			root.Children.Add( nameToken );

			foreach( BindingContext c in m_context.Values )
			{
				root.Children.Add( c.Generate() );
			}
			return root;
		}

		/// <summary>
		/// The new context starts with no bindings; a duplicate name's ArgumentException is wrapped
		/// with the context name.
		/// </summary>
		public BindingContext AddContext( string contextName )
		{
			try
			{
				BindingContext newContext = new BindingContext( contextName );
				m_context.Add( contextName, newContext );
				return newContext;
			}
			catch( System.ArgumentException a )
			{
				throw new System.Exception( "'" + contextName + "' is an already defined context.", a );
			}
		}

		public Dictionary<string, BindingContext>.ValueCollection GetContexts()
		{
			return m_context.Values;
		}

		public string PlayerName
		{
			get
			{
				return m_name;
			}
		}

		/// <summary>
		/// An unknown context name throws with that name; InputHandler.UpdateButtons reaches this
		/// on every frame.
		/// </summary>
		public BindingContext this[string key]
		{
			get
			{
				try
				{
					return m_context[key];
				}
				catch( KeyNotFoundException a )
				{
					throw new System.Exception( "'" + key + "' is an undefined context.", a );
				}
			}
		}

		private Dictionary<string, BindingContext> m_context = new Dictionary<string, BindingContext>();
		private string m_name = "";
	}
}
