/*
 * Summary of one guild, filled field by field from a server dictionary by ParseData.
 */
using System.Collections.Generic;

public class GuildSummaryInfo 
{
	public long GID = 0;
	public string CountryCode;
	public bool Open = false;
	public string Name = null;
	public string Motto = null;
	public string Lang = null;
	public int Size = 0; //number of guild members
	public long LastModified = 0;
	
	public GuildSummaryInfo() { }
	
	public void ParseData( Dictionary<string, object> data )
	{		
		// A null dictionary only sets Name to "ParseError"; absent keys leave earlier values in
		// place.
		if(data == null) 
		{			
			Name = "ParseError";
		}
		else
		{
			object val = null;
			if( data.TryGetValue( "gid" , out val ) ) {
				GID = (long) val;	
			}
			
			if( data.TryGetValue( "cc" , out val ) ) {
				CountryCode = (string) val;	
			}
			
			if( data.TryGetValue( "open" , out val ) ) {
				Open = (bool) val;				
			}
			
			if( data.TryGetValue( "name" , out val ) ) {
				Name = (string) val;	
			}
			
			if( data.TryGetValue( "motto" , out val ) ) {
				Motto = (string) val;	
			}
			
			if( data.TryGetValue( "lang" , out val ) ) {
				Lang = (string) val;	
			}
			
			if( data.TryGetValue( "size" , out val ) ) {
				// The value is unboxed as long before narrowing to int, since a direct int cast of
				// a boxed long throws.
				Size = (int)(long) val;
			}
			
			if( data.TryGetValue( "active" , out val ) ) {
				LastModified = (long) val;	
			}
		}
	}
}
