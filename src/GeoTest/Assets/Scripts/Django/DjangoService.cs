/*
 * Wraps the HTTP calls between the game and a Django backend as Unity coroutines, covering session
 * configuration, version checks, player login and registration, scores, game-server instances and
 * server status reports. Each public method only hands its private IEnumerator to a new AsyncTask,
 * and results come back through the optional done callback. Every request is built by joining
 * djangoSettings.ServerAddress with a route. The player and score routes carry a Unix-seconds
 * timestamp, a hash of that timestamp plus djangoSettings.Salt, and user values that are Base64
 * encoded and then URL escaped. Server instances are created, then polled until ready, and the
 * instance's ip and port are written onto GeoglyphLobbyManager.Instance.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Geoglyph;
using Geoglyph.Session;
using Geoglyph.Framework;
using Geoglyph.Framework.Extensions;
using Extensions = Geoglyph.Framework.Extensions.Extensions;
using Geogylph.Framework.AsyncTask;
using Newtonsoft.Json.Linq;
using Geoglyph.Game;
using System.Globalization;
using Geoglyph.Location;
using Geoglyph.Network;

using Action = System.Action; 

using UnityEngine.Networking;

namespace Geoglyph.Django
{
	public static partial class DjangoService
	{
      

        /// <summary>
        /// Read once, when the static class is first initialized, so every task uses this same
        /// settings object; if SessionData later swaps in a different DjangoSettings instance, this
        /// field keeps the old reference.
        /// </summary>
        private static DjangoSettings djangoSettings = SessionData.Instance.DjangoSettings;


        #region public methods 


        /// <summary>
        /// The created AsyncTask is not stored, so this call and the others below cannot be
        /// cancelled from here; callers learn the result only through done.
        /// </summary>
        public static void LoadSessionConfigs(System.Action<List<string>> done)
        {
            new AsyncTask(TaskLoadSessionConfigs(done));
        }

        public static void LoadConfiguration(string name, System.Action<JObject> done)
        {
            new AsyncTask(TaskLoadConfiguration(name, done));
        }

        public static void ReportShutdown(string serverId, System.Action done)
        {
            new AsyncTask(TaskReportShutdown(serverId, done));
        }

        /// <summary>
        /// Fire-and-forget: no callback, and the response is never read.
        /// </summary>
        public static void ReportServerError(string serverId)
        {
            new AsyncTask(TaskReportServerError(serverId));
        }
        
        /// <summary>
        /// idle selects ServerState.Idle, otherwise ServerState.Busy, and the state is sent as its
        /// integer value.
        /// </summary>
        public static void ReportServerStatus(string serverId, bool idle)
        {
            new AsyncTask(TaskReportServerStatus(serverId, idle));
        }

        /// <summary>
        /// done receives (versions match, server version), or (false, -1) when the server could not
        /// be asked.
        /// </summary>
        public static void CheckVersion(int localVersion, System.Action<bool, int> done)
		{
			new AsyncTask(TaskCheckVersion(localVersion, done));
		}

		public static void TransmitScore(string email, int score, System.Action<bool> done)
		{
			new AsyncTask (TaskTransmitScore (email, score, done));
		}

		public static void RetrieveScore(string email, System.Action<int> done)
		{
			new AsyncTask (TaskRetrieveScore (email, done));
		}

		/// <summary>
		/// done receives (success, session uid or error message, nick or empty string).
		/// </summary>
		public static void LoginPlayer(string email, string password, System.Action<bool, string, string> done)
		{
			new AsyncTask (TaskLoginPlayer(email, password, done));
		} 

		public static void RegisterPlayer(string email, string nick, string password, System.Action<bool, string> done)
		{
			new AsyncTask (TaskRegisterPlayer (email, nick, password, done));
		}

		public static void RetrieveSessions(LocationData location, System.Action<bool, JObject, string> done)
		{
			new AsyncTask (TaskRetrieveSessions (location, done));
		}

		public static void RetrieveHighscore(System.Action<bool, List<Pair<string, int>>> done)
		{
			new AsyncTask (TaskRetrieveHighscore(done));
		}

		public static void RetrieveScoreEnvironment(string userEmail, System.Action<bool, int, List<Pair<string,int>>, List<Pair<string,int>>> done)
		{
			new AsyncTask (TaskRetrieveScoreEnvironment(userEmail, done));
		}

		/// <summary>
		/// On success done receives (true, server id, empty string) and the lobby manager's address
		/// and port are already set; on failure it receives (false, empty string, error text).
		/// </summary>
		public static void CreateNewServerInstance(string userEmail, LocationData location, System.Action<bool,string,string> done)
		{
			new AsyncTask (TaskCreateNewServerInstance(userEmail, location, done));
		}

		/// <summary>
		/// Intended to follow CreateNewServerInstance with the server id it returned.
		/// </summary>
		public static void WaitForServerInstanceCreated(string serverId, System.Action<bool,string> done)
		{
			new AsyncTask (TaskWaitForServerInstanceCreated(serverId, done));
		}
        
        public static void ValidatePlayer(string userEmail, string id, System.Action<bool> done)
        {
            new AsyncTask(TaskValidatePlayer(userEmail, id, done));
        }

        #endregion

        
        /// <summary>
        /// Starts TaskLoadRegionData, which is defined in another part of this partial class.
        /// </summary>
        public static void LoadRegionData(LocationData location, System.Action<bool, RegionData> done)
        {
            new AsyncTask(TaskLoadRegionData(location, done));
        }
       
        #region private tasks

        /// <summary>
        /// Reports true only when the JSON has outcome "ok" and msg "id valid"; a network error or
        /// any other reply gives false.
        /// </summary>
        private static IEnumerator TaskValidatePlayer(string email, string id, System.Action<bool> done)
        {
            // Whole seconds since the Unix epoch in UTC, truncated to Int32; for example,
            // 1000000000.7 seconds becomes the path segment "1000000000".
            string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
            .TotalSeconds).ToString();
            
            // The server can check this hash against the timestamp in the same URL, which works
            // only if both sides use the same salt.
            string hash = Extensions.ToMD5Hash(time + djangoSettings.Salt);
            
            // The email is Base64 encoded before it goes into the path, and then escaped because
            // Base64 output may contain '/' and '+'.
            string url = djangoSettings.ServerAddress + "validate/" + time + "/" + hash + "/" + Uri.EscapeDataString(Extensions.ToBase64(email)) + "/" + id + "/";
                       
            
            WWW www = new WWW (url);
            // Suspends the coroutine until the request has finished, so error and text are ready
            // to read on the next line.
            yield return www;
			if (www.error == null)
			{
				JObject result = JObject.Parse(www.text);
				if (result != null)
				{
					string outcome = (string)result["outcome"];
					string msg = (string)result["msg"];
					if (outcome == "ok" && msg == "id valid")
					{
						if (done != null)
						{
							done(true);
						}
					}
					else if (done != null)
					{
						done(false);
					}
				}
				else if (done != null)
				{
					done(false);
				}
			}
			else if (done != null)
			{
				done(false);
			}
        }

        private static IEnumerator TaskCreateNewServerInstance(string userEmail, LocationData location, System.Action<bool,string,string> done)
		{
            // "f5" with InvariantCulture always gives five decimals and a '.' separator whatever
            // the device locale, for example 8.123456 becomes "8.12346"; longitude comes before
            // latitude in this route.
            string url = djangoSettings.ServerAddress + "server/createinstance/" + location.longitude.ToString("f5",CultureInfo.InvariantCulture) + "/" + location.latitude.ToString("f5", CultureInfo.InvariantCulture) + "/" + Uri.EscapeDataString(Extensions.ToBase64(userEmail)) + "/?format=json";

			Debug.Log ("URL:" + url);

			UnityEngine.WWW www = new UnityEngine.WWW(url);
			yield return www;

            // Unity puts the HTTP status line under the "STATUS" key, so a reply that has no
            // transport error can still be rejected below when that line lacks "200".
            Dictionary<string, string> rh = www.responseHeaders;

            string error = string.Empty;

            if (www.error != null)
            {
                Debug.Log("Could not get game server: " + www.error);
                error = "Error: Could not get game server (www.error):  " + www.error;
                if (done != null) done(false, string.Empty, error);
            }
            else if (rh.ContainsKey("STATUS") && !rh["STATUS"].Contains("200"))
            {
                Debug.Log("WWW error - " + rh["STATUS"] + ": " + www.text);
                error = "Error: " + rh["STATUS"] + ". Content: " + www.text;
                if (done != null) done(false, string.Empty, error);
            }
            else
            {
                JObject serverdata = JObject.Parse(www.text);
                // The reply must contain server.id, server.ip and server.port; the ip and port are
                // stored on the lobby manager before done runs, so a callback can connect right
                // away.
                string serverId = (string)serverdata["server"]["id"];
                GeoglyphLobbyManager.Instance.networkAddress = (string)serverdata["server"]["ip"];
                GeoglyphLobbyManager.Instance.networkPort = (int)serverdata["server"]["port"];
                if (done != null) done(true, serverId, error);
            }
        }
		
		/// <summary>
		/// Polls the instance state every two seconds and finishes with exactly one done call: true
		/// once the state reaches ServerState.Idle or higher, or false on a network error, a
		/// non-200 status, or the Error state.
		/// </summary>
		private static IEnumerator TaskWaitForServerInstanceCreated(string serverId, System.Action<bool,string> done)
		{
			string url = djangoSettings.ServerAddress + "server/getinstancestate/" + serverId + "/?format=json";
			
			// Starting at 0 makes the loop send its first request, as long as Idle is above zero.
			int serverstate = 0;
			
			while (serverstate < (int)ServerState.Idle)
			{
				WWW www = new WWW(url);
				yield return www;

                Dictionary<string, string> rh = www.responseHeaders;

                string error = string.Empty;

				if (www.error != null)
				{
					Debug.Log("Could not get game server: " + www.error);
                    error = "Error: Could not get game server (www.error):  " + www.error;
                    if (done != null) done(false, error);
                    // yield break ends the polling so done is not called a second time.
                    yield break;
				}
                if (rh.ContainsKey("STATUS") && !rh["STATUS"].Contains("200"))
                {
                    Debug.Log("Error - " + rh["STATUS"] + ": " + www.text);
                    error = "Error: " + rh["STATUS"] + ". Content: " + www.text;
                    if (done != null) done(false, error);
                    yield break;
                }


                JObject result = JObject.Parse (www.text);
				
				// The reply is expected to be an object whose "result" field holds the state as an
				// integer.
				serverstate = (int)result["result"];

                Debug.Log("Server is in state: " + serverstate);

				// Checked before the Idle comparison, so an Error state stops polling instead of
				// being waited on.
				if (serverstate == (int)ServerState.Error)
				{
                    Debug.Log("Something went wrong with the server...");
                    error = "Sorry, the server currently has some issues.";
                    if (done != null)
                        done(false, error);
                    yield break;
				}
				
				if (serverstate < (int)ServerState.Idle)
				{
					// Each poll builds a new WWW, so a state still below Idle leads to another
					// request after the wait.
					yield return new WaitForSeconds(2.0f);
				}
				else
				{
                    // No yield break is needed here, because serverstate is now at least Idle and
                    // the while condition ends the loop.
                    if (done != null) done(true, null);
                }
			}
		}

        /// <summary>
        /// done always gets a list with "local" in it, so the caller can always pick the built-in
        /// configuration.
        /// </summary>
        private static IEnumerator TaskLoadSessionConfigs(System.Action<List<string>> done)
        {
            string url = djangoSettings.ServerAddress + "sessions/";
            
            Debug.Log("Loading session Config names from " + url);
            
            WWW www = new WWW(url);
            yield return www;
            
            if (www.error != null)
            {
				Debug.LogError ("Could not load configurations from server at " + url + " : " + www.error);
				// On failure "local" is the only option offered.
				List<string> configurations = new List<string> {"local"};
				if (done != null)
				{
					done(configurations);
				}
            }
			else
			{
			
	            JArray serverConfs = JArray.Parse(www.text);
	
				List<string> configurations = serverConfs.Select(d => d.ToString()).ToList();
				// Server names keep their order and "local" is added last; a reply of ["a","b"]
				// gives ["a","b","local"].
				configurations.Add("local");
	
				if (done != null)
				{
					done(configurations);
				}
            }
        }

        /// <summary>
        /// "local" and the empty string both load the bundled Resources asset without any request,
        /// and a failed download falls back to the same asset, so done is called with a parsed
        /// JObject on either path.
        /// </summary>
        private static IEnumerator TaskLoadConfiguration(string name, System.Action<JObject> done)
        {
            Debug.Log("Loading config: " + name);

            JObject config;

            if (name == "local" || name == string.Empty)
            {
                // Resources.Load runs synchronously, so on this branch done is called before the
                // coroutine yields even once.
                TextAsset defaultConf = Resources.Load("Configurations/defaultConfig") as TextAsset;
                config = JObject.Parse(defaultConf.text);
                if (done != null)
                {
                    done(config);
                }
            }
            else
            {
                string url = djangoSettings.ServerAddress + "session/" + name + "/";
                
                WWW www = new WWW(url);
                yield return www;
                
                if (www.error != null)
                {				
                    Debug.Log("Could not load configuration from server at " + url + " : " + www.error);
                    TextAsset defaultConf = Resources.Load("Configurations/defaultConfig") as TextAsset;
                    config = JObject.Parse(defaultConf.text);
                    
                }
                else
                {
                    // The server's JSON is used as is; unlike the failure branch, the default is
                    // not merged in.
                    config = JObject.Parse(www.text);
                }
                
                if (done != null)
                {
                    done(config);
                }
            }
           
            
        }

		#region Game Server call backs
		/// <summary>
		/// The reply is ignored; done runs after the request finishes and a further one-second
		/// wait, whether or not the update succeeded.
		/// </summary>
		private static IEnumerator TaskReportShutdown(string serverId, System.Action done)
		{
			Debug.Log("Reporting shutdown");
			
			// Concatenating the enum calls its ToString, so the path ends with the member's name;
			// TaskReportServerStatus appends an integer cast instead.
			string url = djangoSettings.ServerAddress + "server/update/" + serverId + "/" + ServerState.Exiting;
			WWW www = new WWW(url);
			yield return www;
            
            // wait 1 sec before reporting back
            yield return new WaitForSeconds(1.0f);
            
            if (done != null) done();
        }

        private static IEnumerator TaskReportServerError(string serverId)
        {
            Debug.Log("Reporting error");

            // As with the shutdown report, the enum is appended by name, and nothing is done with
            // the response.
            string url = djangoSettings.ServerAddress + "server/update/" + serverId + "/" + ServerState.Error;
            WWW www = new WWW(url);
            yield return www;
        }

        private static IEnumerator TaskReportServerStatus(string serverId, bool idle)
        {
            Debug.Log("Reporting server status: " + (idle ? "idle" : "busy"));
            
            // Cast to int, so the state is sent as its number.
            int state = idle ? (int)ServerState.Idle : (int)ServerState.Busy;
            string url = djangoSettings.ServerAddress + "server/update/" + serverId + "/" + state;
            WWW www = new WWW(url);
            yield return www;
        }

        /// <summary>
        /// A matching server version gives (true, version); a mismatch gives (false, server
        /// version), for example local 3 and server 4 give (false, 4); failures give (false, -1).
        /// </summary>
        private static IEnumerator TaskCheckVersion(int localVersion, System.Action<bool,int> done)
        {
           string url = djangoSettings.ServerAddress + "getversion/";
           
           WWW www = new WWW (url);
           yield return www;
		   
		   Dictionary<string, string> rh = www.responseHeaders;
           
           if (www.error != null)
           {
               Debug.Log("Could not get version from server: " + www.error);
               if (done != null) done(false, -1);
           }
           else if (rh.ContainsKey("STATUS") && !rh["STATUS"].Contains("200"))
           {
               Debug.Log ("Could not get version from server: " + www.error);
               if (done != null) done(false, -1);
           }
           else
           {
               JObject res = JObject.Parse (www.text);
               // Expects an object with an integer "version" field.
               int version = (int)res["version"];
               
               if (version == localVersion)
               {
                   if (done != null) done(true, version);
               }
               else
               {
                  if (done != null) done(false, version);
               }
           }
        }
		 
		/// <summary>
		/// Transmits the score to the server.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="userEmail">User mail.</param>
		/// <param name="score">Score.</param>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskTransmitScore(string userEmail, int score, System.Action<bool> done)
		{
			// Same Unix-seconds timestamp and salted hash as the other signed routes.
			string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
			               .TotalSeconds).ToString();
			
			string hash = Extensions.ToMD5Hash(time + djangoSettings.Salt);
			
			// Uses the same route as TaskRetrieveScore; sending the form below makes WWW issue a
			// POST instead of a GET.
			string url = string.Format("{0}user/score/{1}/{2}/{3}/", djangoSettings.ServerAddress, time, hash, Uri.EscapeDataString(Extensions.ToBase64(userEmail)));
			
			WWWForm form = new WWWForm();
			// The score is sent in the POST body as the field "score", not in the path.
			form.AddField("score", score);
			
			WWW www = new WWW(url, form);
			yield return www;
			
			// Success means only that the transport reported no error; the response body is not
			// checked.
			if (www.error == null)
			{
				Debug.Log("Transmitting score - success!");
				if (done != null)
				{
					done(true);
				}
			}
			else
			{
				Debug.Log("Transmitting score - failed: " + www.text);
				if (done != null)
				{
					done(false);
				}
			}
		}
		
		/// <summary>
		/// Retrieves the score from the server.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="userEmail">User mail.</param>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskRetrieveScore(string userEmail, System.Action<int> done)
		{
			string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
			               .TotalSeconds).ToString();

			string hash = Extensions.ToMD5Hash(time + djangoSettings.Salt);
			
			string url = string.Format("{0}user/score/{1}/{2}/{3}/", djangoSettings.ServerAddress, time, hash, Uri.EscapeDataString(Extensions.ToBase64(userEmail)));
			
			WWW www = new WWW(url);
			yield return www;
			
			if (www.error == null)
			{
				JObject playerScore = JObject.Parse(www.text);
				if (playerScore == null)
				{
					if (done != null)
					{
						done(-1);
					}
				}

				// Only the exact outcome string "works" counts as success.
				bool outcome = ((string)playerScore["outcome"] == "works");
				
				if (outcome)
				{
					int serverScore = (int)playerScore["score"];

					if (done != null)
					{
						done(serverScore);
					}
				}
				else if (done != null)
				{
					done(-1);
				}
			}
			else
			{
				if (done != null)
				{
					done(-1);
				}
			}
		}
		
		/// <summary>
		/// Logs the player in on the server.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="email">Email.</param>
		/// <param name="password">Password.</param>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskLoginPlayer(string email, string password, System.Action<bool, string, string> done)
		{
			string address = djangoSettings.ServerAddress;
			
			string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
			               .TotalSeconds).ToString();

			string hash = Extensions.ToMD5Hash(time + djangoSettings.Salt);
			
			string encodedMail = Uri.EscapeDataString(Extensions.ToBase64(email));
			string encodedPassword = Uri.EscapeDataString(Extensions.ToBase64(password));
			
			string url = string.Format("{0}login/{1}/{2}/{3}/{4}/", address, time, hash, encodedMail, encodedPassword);
			
			WWW www = new WWW(url);
			yield return www;
			
			if (www.error == null)
			{
				JObject result = JObject.Parse(www.text);
				
				if (result != null)
				{
					// Only an outcome of exactly "error" is treated as a failure; any other
					// outcome is taken as a successful login.
					bool error = ((string)result["outcome"] == "error");
					string message = (string)result["msg"];
					
					if (done != null)
					{
						if (error)
						{
							done(false, message, string.Empty);
							
						}
						else
						{
							// On success the second argument is the session uid, not a message,
							// and the third is the player's nick.
							done(true, (string)result["sessionUid"], (string)result["nick"]);
						}
					}
				}
				else
				{
					if (done != null)
					{
						done(false, "Could not login: unknown error.", string.Empty);
					}
					Debug.Log("WWW error: unknown error.");
				}
			}
			else
			{
				if (done != null)
				{
					done(false, "Could not login. Please check your network connection.", string.Empty);
				}
				Debug.Log("WWW Error: " + www.error);
			}
		}
		
		/// <summary>
		/// Registers the player on the server.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="email">Email.</param>
		/// <param name="nick">Nick.</param>
		/// <param name="password">Password.</param>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskRegisterPlayer(string email, string nick, string password, System.Action<bool, string> done)
		{
            string serverAddress = djangoSettings.ServerAddress;
			
			string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
			               .TotalSeconds).ToString();
			
			string hash = Extensions.ToMD5Hash(time + djangoSettings.Salt);
			
			// Escape request since it is base64, which can contain any char
			string nickEscaped = Uri.EscapeDataString(Extensions.ToBase64(nick));
			string emailEscaped = Uri.EscapeDataString(Extensions.ToBase64(email));
			string pwEscaped = Uri.EscapeDataString(Extensions.ToBase64(password));
			
			// Path order is time, hash, nick, email, password.
			string url = string.Format("{0}register/{1}/{2}/{3}/{4}/{5}/", serverAddress, time, hash, nickEscaped, emailEscaped, pwEscaped);
			
			WWW www = new WWW(url);
			yield return www;
			
			if (www.error == null)
			{
				Debug.Log("WWW Ok!: " + www.text);
				
				JObject result = JObject.Parse(www.text);
				if (result != null)
				{
					// Registration counts as successful when the "error" field is missing, null or
					// empty.
					string error = (string)result["error"];

					if (done != null)
					{
						if (!string.IsNullOrEmpty(error))
						{
							done(false, error);
						}
						else
						{
							done(true, "You have been registered.");
						}
					}
				}
				else
				{
					if (done != null)
					{
						done(false, "Unknown error");
					}
				}
			}
			else
			{
				Debug.Log("WWW Error: " + www.error);
				
				if (done != null)
				{
					done(false, www.error);
				}
			}
		}

		/// <summary>
		/// Retrieves the sessions.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="location">Location.</param>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskRetrieveSessions(LocationData location, System.Action<bool, JObject, string> done)
		{
			string serverAddress = djangoSettings.ServerAddress;

			string gpsLongEncoded = location.longitude.ToString("f5",CultureInfo.InvariantCulture);
			string gpsLatEncoded = location.latitude.ToString("f5", CultureInfo.InvariantCulture);
			
			// Same f5 invariant coordinate format as server creation, with longitude first.
			string url = string.Format("{0}server/getinstances/{1}/{2}/?format=json", serverAddress, gpsLongEncoded, gpsLatEncoded);
			
			WWW www = new WWW(url);
			yield return www;


            if (done != null)
			{
                Dictionary<string, string> header = www.responseHeaders;
                if (header.ContainsKey("STATUS") && header["STATUS"].Contains("429"))
				{
					done(false, null, "Servers are busy, please try again later.");
				}
				else if (www.error != null)
				{
					done(false, null, "Couldn't retrieve game servers: " + www.text);
				}
				else
				{
					done(true, JObject.Parse(www.text), string.Empty);
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Retrieves the highscore.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskRetrieveHighscore(System.Action<bool, List<Pair<string, int>>> done)
		{
			string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
			               .TotalSeconds).ToString();

			string hashbase = Extensions.ToMD5Hash(time + djangoSettings.Salt);
			
			string url = string.Format("{0}highscore/{1}/{2}/", djangoSettings.ServerAddress, time, hashbase);
			
			WWW www = new WWW(url);
			yield return www;
			
			if (www.error == null)
			{
				JObject obj = JObject.Parse(www.text);
				if (obj == null)
				{
					Debug.Log("Malformed json: " + www.text);

					if (done != null)
					{
						done(false, null);
					}
				}
				
				// Only the exact outcome "works" leads to reading the "highscore" array.
				bool outcome = ((string)obj["outcome"] == "works");
				
				if (outcome)
				{
					// Each entry must have "nick" and "score"; the pairs keep the order the server
					// sent them in.
					List<JToken> highscore = obj["highscore"].ToList();
					List<Pair<string,int>> parsedScore = new List<Pair<string,int>>();
					
					foreach(JToken currscore in highscore)
					{
						string currnick = (string)(currscore["nick"]);
						int currscorenum = (int)currscore["score"];
						
						parsedScore.Add(new Pair<string, int>(currnick, currscorenum));
					}
					
					if (done != null)
					{
						done(true, parsedScore);
					}
				}
				else
				{
					Debug.Log("Retrieving high score failed - outcome: " + (string)obj["outcome"]);

					if (done != null)
					{
						done(false, null);
					}
				}
			}
			else
			{
				Debug.Log("WWW error: " + www.error);
				
				if (done != null)
				{
					done(false, null);
				}
			}
		}
		
		/// <summary>
		/// Retrieves the score and the environment around it.
		/// </summary>
		/// <returns>The coroutine.</returns>
		/// <param name="userEmail">User mail.</param>
		/// <param name="done">Done.</param>
		private static IEnumerator TaskRetrieveScoreEnvironment(string userEmail, System.Action<bool, int, List<Pair<string, int>>, List<Pair<string, int>>> done)
		{
			string time = ((Int32)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0))
			               .TotalSeconds).ToString();

		    string hashbase = Extensions.ToMD5Hash(time + DjangoService.djangoSettings.Salt);
			
			string escapedMail = Uri.EscapeDataString(Extensions.ToBase64(userEmail));
			// Unlike the plain score route, no slash comes before the query string; the path ends
			// with the escaped email and then "?rank=1".
			string url = string.Format("{0}user/score/{1}/{2}/{3}?rank=1", djangoSettings.ServerAddress, time, hashbase, escapedMail);
			
			WWW www = new WWW(url);
			yield return www;
			
			if (www.error == null)
			{
				
				Debug.Log(www.text);
			    JObject obj = JObject.Parse(www.text);
				
				if (obj == null)
				{
					Debug.Log("Malformed JSON: " + www.text);

					if (done != null)
					{
						done(false, -1, null, null);
					}
				}

				bool outcome = ((string)obj["outcome"] == "works");
				
				if (outcome)
				{
					// "better" and "worse" are expected to be arrays of nick and score objects;
					// each becomes its own list in server order.
					List<JToken> better = obj["better"].ToList();
					List<JToken> worse = obj["worse"].ToList();
					int score = (int)obj["score"];
					
					List<Pair<string, int>> parsedBetter = new List<Pair<string, int>>();
					List<Pair<string, int>> parsedWorse = new List<Pair<string, int>>();
					
					foreach(JToken currscore in better)
					{
						string currnick = (string)(currscore["nick"]);
						int currnum = (int)currscore["score"];
						
						parsedBetter.Add(new Pair<string, int>(currnick, currnum));
					}
					
					foreach(JToken currscore in worse)
					{
						string currnick = (string)(currscore["nick"]);
						int currnum = (int)currscore["score"];
						
						parsedWorse.Add(new Pair<string, int>(currnick, currnum));
					}
					
					if (done != null)
					{
						// Success passes the player's score and both lists; every failure path
						// passes -1 and two nulls instead.
						done(true, score, parsedBetter, parsedWorse);
					}
				}
				else
				{
					Debug.Log("Retrieving high score failed - outcome: " + (string)obj["outcome"]);

					if (done != null)
					{
						done(false, -1, null, null);
					}
				}
			}
			else
			{
				Debug.Log("WWW error: " + www.error);

				if (done != null)
				{
					done(false, -1, null, null);
				}
			}
		}
        #endregion
    }
}
