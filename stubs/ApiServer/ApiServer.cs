// Stand-in for the product's web API (the address in the setting ApiBaseUrl) that the container's
// RegistrationRepository and FeedbackAPIService call, and for Application Insights' ingestion
// endpoint. It listens on 127.0.0.1, answers every route those callers use inside the ApiResponse
// envelope (Success, Data, Error), computing each answer from the request, its data file and its
// asset folder, and keeps the telemetry that arrives.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
	public class ApiServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly JObject _data;
		private readonly string _assetsFolder;
		private readonly string _downloadsFolder;
		private readonly Dictionary<string, JObject> _registrations = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
		private readonly List<JObject> _feedback = new List<JObject>();
		private readonly Dictionary<int, JObject> _attachments = new Dictionary<int, JObject>();
		private int _lastAttachmentId;

		/// <summary>
		/// Telemetry items received on the ingestion endpoint, in the order they arrived.
		/// </summary>
		public List<JObject> Telemetry { get; } = new List<JObject>();

		public string BaseUrl { get; }

		public ApiServer(int port, string assetsFolder = null)
		{
			var home = AppDomain.CurrentDomain.BaseDirectory;
			_data = JObject.Parse(File.ReadAllText(Path.Combine(home, "data.json")));
			_assetsFolder = Path.GetFullPath(assetsFolder ?? Path.Combine(home, "assets"));
			_downloadsFolder = Path.Combine(home, "downloads");
			BaseUrl = $"http://127.0.0.1:{port}";
			_listener.Prefixes.Add(BaseUrl + "/");
		}

		public static void Main(string[] args)
		{
			using (var server = new ApiServer(int.Parse(args[0]), args.Length > 1 ? args[1] : null))
			{
				server.Start();
				Console.WriteLine($"API stand-in listening on {server.BaseUrl}; assets from {server._assetsFolder}. Enter ends it.");
				if (Console.ReadLine() == null)
				{
					System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
				}
			}
		}

		public void Start()
		{
			_listener.Start();
			Task.Run(async () =>
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try { context = await _listener.GetContextAsync(); }
					catch (Exception) { return; }
					var _ = Task.Run(() => Handle(context));
				}
			});
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			var path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
			try
			{
				if (path.EndsWith("/track"))
				{
					Ingest(request, context.Response);
				}
				else if (request.HttpMethod == "GET" && path.StartsWith("/assets/"))
				{
					SendFile(context.Response, _assetsFolder, request.Url.AbsolutePath.Substring("/assets/".Length));
				}
				else if (request.HttpMethod == "GET" && path.StartsWith("/downloads/"))
				{
					SendFile(context.Response, _downloadsFolder, request.Url.AbsolutePath.Substring("/downloads/".Length));
				}
				else if (request.HttpMethod == "GET" && path == "/telemetry")
				{
					lock (Telemetry) { Send(context.Response, 200, "application/json", JsonConvert.SerializeObject(Telemetry)); }
				}
				else if (path.StartsWith("/api/"))
				{
					Envelope(context.Response, 200, true, Route(request, path), null);
				}
				else
				{
					Send(context.Response, 404, "text/plain", "Not found");
				}
			}
			catch (ApiError e)
			{
				Envelope(context.Response, e.Status, false, null, e.Message);
			}
			catch (Exception e)
			{
				Send(context.Response, 500, "text/plain", e.Message);
			}
		}

		private JToken Route(HttpListenerRequest request, string path)
		{
			switch (request.HttpMethod + " " + path)
			{
				case "GET /api/firms": return _data["Firms"];
				case "GET /api/roles": return _data["Roles"];
				case "GET /api/products": return _data["Products"];
				case "GET /api/feedbacktypes": return _data["FeedbackTypes"];
				case "GET /api/followuptypes": return _data["FollowUpTypes"];
				case "GET /api/acceptablefileextensions": return _data["AcceptableFileExtensions"];
				case "GET /api/getassets": return new JArray(ListAssets().Select(a => new JObject { ["Name"] = Path.GetFileName(a.Key), ["Alias"] = a.Key, ["StorageUrl"] = a.Value }));
				case "POST /api/register": return Register(ReadJson(request));
				case "POST /api/salesrep": return FindSalesRep(ReadJson(request));
				case "POST /api/productupdates": return CheckProductUpdate(ReadJson(request));
				case "POST /api/checkforupdates": return CheckForUpdates(ReadJson(request));
				case "POST /api/report": return BuildReport(ReadJson(request));
				case "POST /api/feedback": return SubmitFeedback(ReadJson(request));
				case "POST /api/feedbackattachments": return UploadAttachment(request);
			}

			if (request.HttpMethod == "DELETE" && path.StartsWith("/api/feedbackattachments/"))
			{
				lock (_attachments)
				{
					if (!int.TryParse(path.Substring("/api/feedbackattachments/".Length), out var id) || !_attachments.Remove(id))
					{
						throw new ApiError(404, "Attachment not found.");
					}
				}

				return JValue.CreateNull();
			}

			throw new ApiError(404, $"No route {request.HttpMethod} {path}.");
		}

		#region Account

		private JToken Register(JObject info)
		{
			var email = (string)info["Email"];
			if (string.IsNullOrWhiteSpace(email))
			{
				throw new ApiError(400, "Email is required.");
			}

			lock (_registrations)
			{
				if (!_registrations.TryGetValue(email, out var registration))
				{
					registration = new JObject { ["Id"] = Guid.NewGuid(), ["Enabled"] = true };
					_registrations[email] = registration;
				}

				foreach (var field in new[] { "Email", "FirstName", "CompanyName", "CompanySize", "Role", "Country", "CompanyPostalCode" })
				{
					if (!string.IsNullOrWhiteSpace((string)info[field]))
					{
						registration[field] = info[field];
					}
				}

				return registration.DeepClone();
			}
		}

		private JToken FindSalesRep(JObject info)
		{
			var firm = (string)info["FirmName"] ?? "";
			var postalCode = (string)info["FirmPostalCode"] ?? "";
			var reps = _data["SalesReps"].Cast<JObject>().ToList();
			var rep = reps.FirstOrDefault(r => r["Firms"].Any(f => string.Equals((string)f, firm, StringComparison.OrdinalIgnoreCase)))
				?? reps.FirstOrDefault(r => postalCode.Length > 0 && r["PostalCodePrefixes"].Any(p => postalCode.StartsWith((string)p)));
			if (rep == null)
			{
				throw new ApiError(404, $"No sales rep covers firm '{firm}' or postal code '{postalCode}'.");
			}

			bool engaged;
			lock (_registrations) { engaged = _registrations.Values.Any(r => (string)r["Id"] == (string)info["UserId"]); }
			var answer = new JObject(rep.Properties().Where(p => p.Name != "Firms" && p.Name != "PostalCodePrefixes"));
			answer["EngagedUser"] = engaged ? "Yes" : "No";
			return answer;
		}

		private JToken CheckProductUpdate(JObject info)
		{
			var product = _data["ProductUpdates"].FirstOrDefault(p => string.Equals((string)p["ProductName"], (string)info["ProductName"], StringComparison.OrdinalIgnoreCase));
			if (product == null || !Version.TryParse((string)info["ProductVersion"], out var installed))
			{
				throw new ApiError(400, $"Unknown product '{info["ProductName"]}' or version '{info["ProductVersion"]}'.");
			}

			return new JObject
			{
				["Id"] = Guid.NewGuid(),
				["IsOutdated"] = installed < Version.Parse((string)product["LatestVersion"]),
				["LatestVersion"] = product["LatestVersion"],
				["LatestInstallerUrl"] = $"{BaseUrl}/downloads/{product["InstallerFile"]}",
				["ReleaseNotes"] = product["ReleaseNotes"],
				["SupportedRevitVersions"] = product["SupportedRevitVersions"],
			};
		}

		#endregion

		#region Assets and reports

		/// <summary>
		/// Every file under the asset folder by its alias (the relative path with backslashes) and its address.
		/// </summary>
		private Dictionary<string, string> ListAssets()
		{
			return Directory.GetFiles(_assetsFolder, "*", SearchOption.AllDirectories)
				.Select(f => f.Substring(_assetsFolder.Length).TrimStart('/', '\\'))
				.ToDictionary(r => r.Replace('/', '\\'), r => $"{BaseUrl}/assets/{r.Replace('\\', '/')}");
		}

		private JToken CheckForUpdates(JObject request)
		{
			var assets = ListAssets();
			var answer = new JArray();
			foreach (var item in request["UpdateRequestItems"] ?? new JArray())
			{
				var alias = (string)item["AssetName"];
				if (alias == null || !assets.TryGetValue(alias, out var url))
				{
					continue;
				}

				var modified = File.GetLastWriteTime(Path.Combine(_assetsFolder, alias.Replace('\\', Path.DirectorySeparatorChar)));
				var known = item["AssetDate"]?.Type == JTokenType.Date ? (DateTime?)item["AssetDate"] : null;
				if (known == null || modified > known.Value)
				{
					answer.Add(new JObject { ["AssetName"] = alias, ["LastModifiedDate"] = modified, ["StorageURL"] = url });
				}
			}

			return answer;
		}

		private JToken BuildReport(JObject request)
		{
			var report = new StringBuilder($"Report {request["Type"]} as {request["Format"]}\n");
			var content = JToken.Parse((string)request["SerializedContent"] ?? "null");
			foreach (var line in content is JObject obj ? obj.Properties().Select(p => $"{p.Name}: {p.Value}") : content is JArray list ? list.Select(i => i.ToString(Formatting.None)) : new[] { content.ToString() })
			{
				report.Append(line).Append('\n');
			}

			return report.ToString();
		}

		#endregion

		#region Feedback

		private JToken SubmitFeedback(JObject info)
		{
			if (string.IsNullOrWhiteSpace((string)info["Description"]))
			{
				throw new ApiError(400, "Description is required.");
			}

			if (!_data["Products"].Any(p => (int)p["ProductId"] == (int?)info["ProductId"]))
			{
				throw new ApiError(400, $"Unknown product {info["ProductId"]}.");
			}

			lock (_feedback)
			{
				var feedbackId = _feedback.Count + 1;
				lock (_attachments)
				{
					foreach (var id in info["AttachmentIds"]?.Values<int>() ?? Enumerable.Empty<int>())
					{
						if (!_attachments.TryGetValue(id, out var attachment))
						{
							throw new ApiError(400, $"Unknown attachment {id}.");
						}

						attachment["FeedbackId"] = feedbackId;
					}
				}

				info["FeedbackId"] = feedbackId;
				_feedback.Add(info);
				return new JObject { ["FeedbackId"] = feedbackId, ["AttachmentIds"] = info["AttachmentIds"] };
			}
		}

		private JToken UploadAttachment(HttpListenerRequest request)
		{
			var boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
			var latin1 = Encoding.GetEncoding("ISO-8859-1");
			string body;
			using (var reader = new StreamReader(request.InputStream, latin1)) { body = reader.ReadToEnd(); }

			var part = body.Split(new[] { boundary }, StringSplitOptions.None).FirstOrDefault(p => p.Contains("filename="));
			if (part == null)
			{
				throw new ApiError(400, "No file in the upload.");
			}

			var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			var fileName = part.Substring(0, headerEnd).Split(';').Select(h => h.Trim()).First(h => h.StartsWith("filename=")).Substring("filename=".Length).Split('\r')[0].Trim('"');
			var bytes = latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
			if (!_data["AcceptableFileExtensions"].Values<string>().Contains(Path.GetExtension(fileName).ToLowerInvariant()))
			{
				throw new ApiError(400, $"Files of type '{Path.GetExtension(fileName)}' are not accepted.");
			}

			lock (_attachments)
			{
				var id = ++_lastAttachmentId;
				var attachment = new JObject
				{
					["FeedbackAttachmentId"] = id,
					["FeedbackId"] = null,
					["FileName"] = fileName,
					["FileURL"] = $"{BaseUrl}/api/feedbackattachments/{id}",
					["Size"] = bytes.Length,
					["CreatedBy"] = WebUtility.UrlDecode(request.Headers["X-App-Identifier"] ?? ""),
					["CreateDateTime"] = DateTime.UtcNow,
					["UpdateDateTime"] = DateTime.UtcNow,
				};
				_attachments[id] = attachment;
				return attachment;
			}
		}

		#endregion

		private void Ingest(HttpListenerRequest request, HttpListenerResponse response)
		{
			Stream stream = request.InputStream;
			if ((request.Headers["Content-Encoding"] ?? "").Contains("gzip"))
			{
				stream = new GZipStream(stream, CompressionMode.Decompress);
			}

			string[] lines;
			using (var reader = new StreamReader(stream)) { lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries); }

			// Every line is taken as accepted and none is checked, unlike Application Insights
			// ingestion, which validates each item and lists rejected ones in errors.
			lock (Telemetry) { Telemetry.AddRange(lines.Select(JObject.Parse)); }
			Send(response, 200, "application/json", JsonConvert.SerializeObject(new { itemsReceived = lines.Length, itemsAccepted = lines.Length, errors = new object[0] }));
		}

		private static JObject ReadJson(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd(), new JsonSerializerSettings { DateParseHandling = DateParseHandling.DateTime }) ?? new JObject();
			}
		}

		private static void SendFile(HttpListenerResponse response, string folder, string relativePath)
		{
			var path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(relativePath)));
			if (!path.StartsWith(Path.GetFullPath(folder)) || !File.Exists(path))
			{
				Send(response, 404, "text/plain", "Not found");
				return;
			}

			var bytes = File.ReadAllBytes(path);
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		private static void Envelope(HttpListenerResponse response, int status, bool success, JToken data, string error)
		{
			Send(response, status, "application/json", new JObject { ["Success"] = success, ["Data"] = data, ["Error"] = error }.ToString(Formatting.None));
		}

		private static void Send(HttpListenerResponse response, int status, string contentType, string body)
		{
			var bytes = Encoding.UTF8.GetBytes(body);
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}

		private class ApiError : Exception
		{
			public int Status { get; }

			public ApiError(int status, string message) : base(message)
			{
				Status = status;
			}
		}
	}
}
