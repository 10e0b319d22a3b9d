/*
 * Groups named Bindings under a context name and an optional display name, keyed in a dictionary
 * by each binding's name. Parse builds a context from a script token and Generate writes it back.
 * InputHandler uses GetButtons and the indexer to walk and look up the bindings every frame.
 */
using System.Collections.Generic;
using GameFramework.Script;

namespace GameFramework.Input
{
	class BindingContext
	{
		public BindingContext()
		{
		}

		public BindingContext( string name)
		{
			m_name = name;
		}

		public void Parse( ScriptToken contextToken )
		{
			foreach( ScriptToken token in contextToken.Children )
			{
				if( token.Name.ToLower().CompareTo( "name" ) == 0 )
				{
					m_name = token.Text;
				}
				else if( token.Name.ToLower().CompareTo( "displayname" ) == 0 )
				{
					m_displayname = token.Text;
				}
				else if( token.Name.ToLower().CompareTo( "binding" ) == 0 )
				{
					Binding newBinding = new Binding();
					newBinding.Parse( token );
					// Dictionary.Add throws ArgumentException when two Binding blocks share a
					// name; unlike AddBinding, Parse does not wrap it.
					m_binds.Add( newBinding.name, newBinding );
				}
				else
				{
					throw new System.Exception( "'" + token.Name + "' is an unkown tag in BindingContext." );
				}
				token.Processed = true;
			}

			// Name may appear anywhere among the children, but if it is absent the check fails
			// here, after all bindings were added.
			if( m_name.Length == 0 )
			{
				throw new System.Exception( "BindingContext require a Name." );
			}
		}

		public ScriptToken Generate()
		{
			ScriptToken root = new ScriptToken();
			root.Name = "BindingContext";

			ScriptToken nameToken = new ScriptToken();
			nameToken.Name = "Name";
			nameToken.Text = m_name;
			root.Children.Add( nameToken );

			// DisplayName is always written, as an empty string if it was never set.
			root.Children.Add( new ScriptToken( "DisplayName", DisplayName ) );

			foreach( Binding b in m_binds.Values )
			{
				root.Children.Add( b.Generate() );
			}

			return root;
		}

		/// <summary>
		/// The new binding starts with both slots None; a name that is already present is reported
		/// with this context's name.
		/// </summary>
		public Binding AddBinding( string bindName )
		{
			try
			{
				Binding b = new Binding();
				b.name = bindName;
				m_binds.Add( bindName, b );
				return b;
			}
			catch( System.ArgumentException a )
			{
				throw new System.Exception( "'" + bindName + "' is already defined in '" + ContextName + "'.", a );
			}
		}

		/// <summary>
		/// Returns the dictionary's live key view, so adding a binding while iterating it throws
		/// InvalidOperationException.
		/// </summary>
		public Dictionary<string, Binding>.KeyCollection GetButtons()
		{
			return m_binds.Keys;
		}

		public string ContextName
		{
			get
			{
				return m_name;
			}
		}

		public string DisplayName
		{
			get
			{
				return m_displayname;
			}
			set
			{
				m_displayname = value;
			}
		}

		/// <summary>
		/// A missing key becomes a message naming both the button and this context.
		/// </summary>
		public Binding this[string key]
		{
			get
			{
				try
				{
					return m_binds[key];
				}
				catch( KeyNotFoundException a )
				{
					throw new System.Exception( "'" + key + "' is an undefined button in '" + ContextName + "'.", a );
				}
			}
		}

		private Dictionary<string, Binding> m_binds = new Dictionary<string,Binding>();
		private string m_name = "";
		private string m_displayname = "";
	}
}
