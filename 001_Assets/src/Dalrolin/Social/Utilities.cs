/*
 * Static string helpers. IsVulgar sanitises input to lowercase ASCII letters, digits and
 * underscores, removes the underscores, then looks for any listed word. GetEndOfURL returns the
 * last path segment of an http or https URL. Sanitise fills one static table and one static buffer
 * on each call, and all calls share them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Dalrolin.Social
{
	public static class Utilities
	{
		[Flags]
		public enum StringSanitiseOptions
		{
			None    = 0,

			Default = 1 << 0,
			Lowercase = 1 << 1
		}

		static HashSet<string> badWords = new HashSet<string>( StringComparer.Ordinal ) { "fuck", "cunt", "shit", "fag" };

		public static bool IsVulgar( string s )
		{
			if( string.IsNullOrEmpty( s ) )
			{
				return false;
			}

			// Default sanitising keeps underscores, so removing them here lets a word split by
			// underscores still match.
			s = Utilities.Sanitise( s, StringSanitiseOptions.Default | StringSanitiseOptions.Lowercase ).Replace( "_", "" );
			if ( string.IsNullOrEmpty( s ) )
			{
				return false;
			}

			foreach( var word in badWords )
			{
				// This is a substring test, so a listed word inside a longer word also counts.
				if( s.Contains( word ) )
				{
					return true;
				}
			}

			return false;
		}
		
		public static string GetEndOfURL( string url )
		{
			var originalName = url;
			url = url.ToLower();

			if ( !url.StartsWith( "http://" ) && !url.StartsWith( "https://" ) )
			{
				// local file path.
				return originalName;
			}

			if ( !Uri.IsWellFormedUriString( url, UriKind.Absolute ) )
			{
				// garbage!
				return originalName;
			}

			try
			{
				var uri = new Uri( url );
				if ( uri.Segments.Length == 0 )
				{
					return originalName;
				}

				return uri.Segments[ uri.Segments.Length - 1 ];
			}
			catch {}
				
			return originalName;
		}
		

		static bool[] validCharacters = new bool[ 256 ];
		static StringBuilder sb = new StringBuilder( 128 );

		public static string Sanitise( string s, StringSanitiseOptions options = StringSanitiseOptions.Default )
		{
			if ( options == StringSanitiseOptions.None )
			{
				return s;
			}

			// Default keeps only ASCII digits, letters and underscore. Without it, every character
			// is kept.
			bool restricted = (options & StringSanitiseOptions.Default) != 0;
			if ( restricted )
			{
				Array.Clear( validCharacters, 0, validCharacters.Length );
				for ( int i = 48; i <= 57; i++ )
				{
					validCharacters[ i ] = true;
				}

				for ( int i = 65; i <= 90; i++ )
				{
					validCharacters[ i ] = true;
				}

				validCharacters[ 95 ] = true;
				for ( int i = 97; i <= 122; i++ )
				{
					validCharacters[ i ] = true;
				}
			}
			else
			{
				for( int i = 0; i < validCharacters.Length; ++i )
				{
					validCharacters[ i ] = true;
				}
			}

			sb.Length = 0;

			bool lowercase = (options & StringSanitiseOptions.Lowercase) != 0;

			for ( int i = 0; i < s.Length; ++i )
			{
				char c = s[ i ];
				// Characters at or above 256 fall outside the table and are kept only when not
				// restricted.
				bool valid = c < validCharacters.Length ? validCharacters[ c ] : !restricted;
				if ( valid )
				{
					if( lowercase )
					{
						sb.Append( Char.ToLower( c ) );
					}
					else
					{
						sb.Append( c );
					}
				}
			}

			return sb.ToString();
		}
	}
}
