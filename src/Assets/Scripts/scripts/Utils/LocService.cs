/*
 * Loads localized text from XML assets into static tables that static lookups read. One asset's
 * "locals" element lists the available locale ids, display names and a default. Each asset's
 * "strings" element supplies text per id for the chosen locale. Awake must run first: it parses
 * the locale list, registers the inspector asset and picks the starting language. Later, LoadLocal
 * rebuilds the string table from every registered asset and tells the interface to refresh.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;

public class LocService : MonoBehaviour {
	/// <summary>
	/// Node of a singly linked list of registered XML assets, headed by rootXmlAsset, with the
	/// newest asset at the head.
	/// </summary>
	private class XmlAsset {
		public TextAsset localXml;
		public bool isLoaded;
		public XmlAsset next;
		
		/// <summary>
		/// Copies each child of the first "strings" element that has an "id" attribute into the
		/// table, keyed by that id. The text comes from the attribute named locId, or from
		/// defaultLoc when the child lacks it. Existing keys are overwritten, so the asset read
		/// last wins.
		/// </summary>
		public void ReadStringList( string locId, Hashtable strings) {
			if( localXml == null)
				return;

			// Set only once an asset is present; a null asset returns early and leaves the flag
			// false.
			isLoaded = true;
			
			XmlDocument  xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml( localXml.text);
			
			XmlElement  rootEl = xmlDoc.DocumentElement;
			if( rootEl == null) {
				Debug.LogError( Time.time + ": Error - Localization XML " + localXml + " have not elements");
				return;
			}
			
			XmlNodeList  xmlNodeList = rootEl.GetElementsByTagName( "strings");
			if( xmlNodeList == null || xmlNodeList.Count == 0) {
				Debug.LogError( Time.time + ": Localization XML not contains strings list");
				return;
			}
			
			XmlNodeList  xmlStrings = xmlNodeList.Item(0).ChildNodes;
			foreach( XmlNode el in xmlStrings) {
				if( el.Attributes == null)
					continue;
				
				XmlNode xmlNode = el.Attributes.GetNamedItem( "id");
				if( xmlNode == null)
					continue;
				
				string strId = xmlNode.Value;
				
				xmlNode = el.Attributes.GetNamedItem( locId);
				if( xmlNode == null)
					xmlNode = el.Attributes.GetNamedItem( defaultLoc);
				
				if( xmlNode == null) 
					continue;
				
				string xmlValue = xmlNode.Value;
				// The XML holds a literal backslash followed by n, and this turns it into a real
				// line break.
				strings[ strId] = xmlValue.Replace( "\\n", "\n");
			}
		}
	}
	
//-------------------------------------------
	
	public TextAsset localXml;

	/// <summary>
	/// Static, so the locale list and string table outlive this component and are shared by every
	/// static lookup.
	/// </summary>
	private static Hashtable	locals = null;
	private static Hashtable	strings = null;
	private static LocService  _singleton = null;
	private XmlAsset rootXmlAsset;
	
	public string localId = "en";
	private static string defaultLoc = "en";
	private static string currentLoc = "en";
	
	public static LocService instance { get { return _singleton;}}
	public static string	curLocalId { get { return currentLoc;}}
	public static int	LocalsQuantity { get { return locals == null ? 0 : locals.Count;}}
	public static Hashtable localsList {get { return locals;}}
	
	/// <summary>
	/// Order matters here. LoadLocals sets the locale list and currentLoc before the first asset is
	/// read with that locale. LoadLocal then rereads everything in the language finally chosen.
	/// </summary>
	void Awake() {
		_singleton = this;
		LoadLocals();
		AddXmlAsset( localXml);

		LoadLocal( GetDefaultLanguage());
	}
	
	/// <summary>
	/// Tries three sources in turn. First the saved "localsId" preference, which PlayerPrefs
	/// returns as empty when unset. Then a mapping from the system language, where Russian,
	/// Ukrainian and Belarusian become "ru" and everything else becomes "en". Each of these counts
	/// only if it appears in the locale list. Last comes the inspector field localId, returned
	/// unchecked.
	/// </summary>
	string GetDefaultLanguage() {
		string prefLanguage = PlayerPrefs.GetString( "localsId");
		if( !string.IsNullOrEmpty( prefLanguage) && locals != null && locals.ContainsKey( prefLanguage))
			return prefLanguage;

		string defLanguage = null;
		switch( Application.systemLanguage) {
		case SystemLanguage.Russian:
		case SystemLanguage.Ukrainian:
		case SystemLanguage.Belarusian:
			defLanguage = "ru";
			break;

		default:
			defLanguage = "en";
			break;
		}

		if( !string.IsNullOrEmpty( defLanguage) && locals != null && locals.ContainsKey( defLanguage))
			return defLanguage;


		return localId;
	}
	
	
	/// <summary>
	/// Duplicates are found by reference equality on the TextAsset. The new asset is put at the
	/// head and read at once in the current locale, so its strings are available before any
	/// LoadLocal.
	/// </summary>
	public void AddXmlAsset( TextAsset xmlAsset) {
		XmlAsset curXml;
		for( curXml = rootXmlAsset; curXml != null; curXml = curXml.next) {
			if( curXml.localXml == xmlAsset) {
				Debug.LogWarning( Time.time +": XmlAsset "+ xmlAsset + " already loaded");
				return;
			}
		}
		
		XmlAsset newXmlAsset = new XmlAsset();
		newXmlAsset.next = rootXmlAsset;
		rootXmlAsset = newXmlAsset;
		
		newXmlAsset.localXml = xmlAsset;
		
		if( strings == null)
			strings = new Hashtable();
		
		newXmlAsset.ReadStringList( curLocalId, strings);
	}


	/// <summary>
	/// An id missing from the list falls back to defaultLoc, and so does any id when the list
	/// failed to load. Assets are read from head to tail, newest first. The first-registered asset
	/// is read last, so its text wins for ids that appear in several assets.
	/// </summary>
	public void LoadLocal( string locId) {
		if( locals == null || !locals.ContainsKey( locId)) {
			Debug.LogWarning( Time.time +": id ("+locId +") have not contains in locals list. Use default local "+defaultLoc);
			locId = defaultLoc;
		}
		
		currentLoc = locId;
		
		if( strings != null)
			strings.Clear();
		
		strings = new Hashtable();
		
		for( XmlAsset x = rootXmlAsset; x != null; x = x.next)
			x.ReadStringList( currentLoc, strings);


		// An empty table is set to null, so GetLocString then returns the ids themselves.
		if( strings.Count == 0)
			strings = null;
		
		if( InterfaceManager.instance != null)
			InterfaceManager.instance.DoChangeLanguage();

	}
	
	/// <summary>
	/// Parses only once per run: if a previous instance already filled the static list, it returns
	/// early. Each child of the first "locals" element with an "id" becomes a key. Its "name"
	/// attribute, or the id itself when absent, becomes the value.
	/// </summary>
	private void LoadLocals() {
		if( locals != null)
			return;
		
		if( localXml == null)
			return;
		
		XmlDocument  xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml( localXml.text);
		
		XmlElement  rootEl = xmlDoc.DocumentElement;
		if( rootEl == null) {
			Debug.LogError( Time.time + ": Error - Localization XML " + localXml + " have not elements");
			return;
		}
		
		XmlNodeList  xmlNodeList = rootEl.GetElementsByTagName( "locals");
		if( xmlNodeList == null || xmlNodeList.Count == 0) {
			Debug.LogError( Time.time + ": Localization XML not contains locals list");
			return;
		}
			
		XmlNodeList  xmlLocals = xmlNodeList.Item(0).ChildNodes;
		
		locals = new Hashtable();
		foreach( XmlNode el in xmlLocals) {
			if( el == null || el.Attributes == null)
				continue;
			
			XmlNode xmlNode = el.Attributes.GetNamedItem( "id");
			if( xmlNode == null)
				continue;
						
			string localeId = xmlNode.Value;
			
			xmlNode = el.Attributes.GetNamedItem( "name");
			string localeName = xmlNode != null ? xmlNode.Value : localeId;
				
			locals.Add( localeId, localeName);
		}
		
		// The "default" attribute replaces defaultLoc only when it names a listed locale;
		// otherwise defaultLoc keeps its earlier value.
		XmlNode xmlParams = xmlNodeList.Item( 0).Attributes.GetNamedItem( "default");
		if( xmlParams!= null && locals.ContainsKey( xmlParams.Value)) {
			defaultLoc = xmlParams.Value;
		}

		currentLoc = defaultLoc;
		
		if( locals.Count == 0)
			locals = null;

		if( locals == null) {
			Debug.LogError( Time.time + ": Error - Localization XML " + localXml + " have not locals parameters");
		}
	}
	
	
	//-------------------------------
	public static string GetLocString( string strId) {
		// A missing table or key yields the id itself, so untranslated text shows its key instead
		// of nothing.
		if( strings == null || !strings.ContainsKey( strId)) {
			Debug.LogWarning( Time.time + ": String \""+strId+"\" is not localized");
			return strId;
		}
						
		return strings[strId] as string;
	}
	
	
	/// <summary>
	/// Replaces every "%%1". For example, "Score: %%1" with "10" gives "Score: 10". A null result
	/// only comes back when a non-string value is stored under the id.
	/// </summary>
	public static string GetLocString( string strId, string param1) {
		string result = GetLocString( strId);
		if( result == null)
			return null;
		
		return result.Replace( "%%1", param1);
	}
	
	public static string GetLocString( string strId, string param1, string param2) {
		string result = GetLocString( strId);
		if( result == null)
			return null;
			
		return result.Replace( "%%1", param1).Replace( "%%2", param2);
	}
	
	//------ locals ------------------
	public static string GetLanguageName( string id) {
		if( locals == null)
			return null;
		
		if( id == null) {
			return locals[ currentLoc] as string;
		}
			
		return locals[ id] as string;
	}
		
	//------------
	public static string GetNextLang( string id) {
		if( locals == null || locals.Keys.Count < 1)
			return id;
		
		bool markIsNext = false;
		// гарантии порядка ключей нет, потому циклируем все
		foreach( string s in locals.Keys) {
			if( markIsNext)
				return s;
			
			if( String.Compare( s, id) == 0)
				markIsNext = true;
		}
		
		// если id - последний элемент, то мы вышли из цикла с истинным флагом: возвращаем первый ключ
		if( markIsNext)
			foreach( string s in locals.Keys)
				return s;
		
		
		return id;
	}

}
