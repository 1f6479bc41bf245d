using System;
using System.Collections;
using System.Text;

namespace Dalvatro.SYSADEX.Util
{
	/// <summary>
	/// Special version of a string tokenizer.
	/// Does not analyze the content for '\"' and parenthesis. 
	/// isReturnTokens is not available.
	/// If more than one consecutive seperator appears, no empty string will be
	/// returned.
	/// </summary>
	public class StringTokenizer : IEnumerable
	{
		/// <summary>
		/// Constructor; Default delimeters are space, carriage return, line feed and tab.
		/// </summary>
		/// <param name="asSource">Source string.</param>
		public StringTokenizer(string asSource) : this(asSource, " \r\n\t")
		{
		}


		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="asSource">Source string.</param>
		/// <param name="asDelimiters">The delimeter.</param>
		public StringTokenizer(string asSource, string asDelimiters) 
		{
			// Tokens are split once here; enumerating later only walks the stored list, so the
			// source is not read again.
			Split(asSource, asDelimiters);
		}


		/// <summary>
		/// This function splits the passed chain (asSource) at every character
		/// contained in asDelimiters. Consecutive delimiters produce no empty
		/// tokens and quotes are not treated specially. E.g. with a space as
		/// delimiter:
		/// par1  par2 par3
		/// This chain will result in the following ArrayList:
		/// par1
		/// par2
		/// par3
		/// </summary>
		/// <param name="asSource">The source string.</param>
		/// <param name="asDelimiters">The delimeter.</param>
		protected void Split(string asSource, string asDelimiters)
		{
			bool lbInsideToken;
			StringBuilder lsbStrValue;
			
			lbInsideToken = false;
			lsbStrValue = new StringBuilder();
			ioElements = new ArrayList();
			
			// Every character of asDelimiters is a delimiter on its own, so their order does not
			// matter. An empty or all-delimiter source gives no tokens, and an empty delimiter
			// string gives the whole source as one token. E.g. " a,,b " with delimiters " ," gives
			// "a" and "b".
			for(int x=0; x<asSource.Length; ++x)
			{
				// If this character is not in the delimiters, add it to the current token
				if(asDelimiters.IndexOf(asSource[x]) < 0)
				{
					lsbStrValue.Append(asSource[x]);
					if (true == lbInsideToken){
					  continue;
					}
					// Memorize that we're inside a token
					//
					lbInsideToken = true;
					continue;
				}
				// Found a seperator. We might already added a token...
				//
				if (false == lbInsideToken){
				  // A delimiter outside a token is skipped, which is why consecutive delimiters
				  // never produce empty tokens.
				  continue;
				}
				// We're no longer inside a token...
				// cut the parameter
				//
				lbInsideToken = false;
				// put the param in the ArrayList (list of params)
				//
				ioElements.Add(lsbStrValue.ToString());
				
				// Start a fresh string
				lsbStrValue.Length = 0;
			}
			// catch the last string, if exists
			//
			if (true == lbInsideToken)
			{
				lbInsideToken = false;
				ioElements.Add(lsbStrValue.ToString());

				// Start a fresh string
				lsbStrValue.Length = 0;
			}
		}


		#region IEnumerable Members
    
		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns>Internal collection enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			return ioElements.GetEnumerator();
		}
    
		#endregion

		/// <summary>
		/// Elements from the String.
		/// </summary>
		private ArrayList ioElements;
	}
}
