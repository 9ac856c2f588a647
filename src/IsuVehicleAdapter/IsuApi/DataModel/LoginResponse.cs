/*
 * Holds the JSON shapes of the ISU login answer, which IsuAgent deserializes during login. Status
 * has no members, so its fields are dropped. LoginData.ToString masks AuthKey, so logging a
 * LoginResponse never prints the key.
 */
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Omnia.IsuVehicleAdapter.IsuApi.DataModel
{
	public class LoginData
	{
		[JsonProperty("username")]		
		public string Username { get; set; }
		
		[JsonProperty("server")]		
		public object Server { get; set; }
		
		[JsonProperty("authKey")]		
		public string AuthKey { get; set; }

		public override string ToString()
			=> $"{nameof(Username)}:{Username}, {nameof(Server)}:{Server}, {nameof(AuthKey)}:***";
	}
	
	public class Status
	{
	}

	public class LoginResponse
    {
        public Status Status { get; set; }
        public LoginData Data { get; set; }

		public override string ToString()
			=> $"{nameof(Status)}:[{Status}], {nameof(Data)}:[{Data}]";
	}
}
