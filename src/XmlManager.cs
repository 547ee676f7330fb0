/*
 * Decodes audio settings text with JSON.Decode into a Hashtable.
 */
using System.Collections;



public class XmlManager {

	public static Hashtable LoadAudio(string xml) {
		
		Hashtable result = JSON.Decode(xml);
		return result;
		
	}
}
