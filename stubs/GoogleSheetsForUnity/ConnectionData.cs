// Stand-in for GoogleSheetsForUnity (a Google Sheets importer, absent here): its connection asset, empty.
using UnityEngine;

namespace GoogleSheetsForUnity
{
	public class ConnectionData : ScriptableObject { }
}
