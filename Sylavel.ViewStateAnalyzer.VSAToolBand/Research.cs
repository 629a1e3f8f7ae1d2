/*
 * Holds a search pattern and the kind of search as read-only values set at construction.
 */
using System;
using System.Windows.Forms;

namespace Sylavel.ViewStateAnalyzer.VSAToolBand {
	public class Research {
		private string _pattern;
		private SearchTypes _searchType;

		public Research(String pattern, SearchTypes searchType) {
			_pattern = pattern;
			_searchType = searchType;
		}

		public string Pattern {
			get {return _pattern;}
		}

		public SearchTypes SearchType {
			get {return _searchType;}
		}
	}
}
