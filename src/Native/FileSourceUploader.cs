/*
 * Sends a byte array as one multipart/form-data POST, using Basic credentials built from the
 * current user and a device id. Returns the response body, or an empty string if any step throws.
 */
using System;
using System.IO;
using System.Net;
using XLabs.Ioc;
using System.Text;

namespace Evtetro.WMS.Native
{

	public class FileSourceUploader
	{
		private readonly ICurrentService _current;
		public FileSourceUploader()
		{
			_current = Resolver.Resolve<ICurrentService>();
		}



        public string UploadFileToRemoteUrl(string baseUrl, string fileName, string deviceId, byte[] imageSource)
		{
			try
			{
					// Generate post objects
					Guid boundary = System.Guid.NewGuid();
					// Create request and receive response
					var postUrl = new Uri(baseUrl);
					HttpWebRequest request = (HttpWebRequest)WebRequest.Create(postUrl);

					// For example, user "u", password "p" and device "d" give the base64 of
					// "u:p:d".
					var credentials = string.Format("{0}:{1}:{2}", _current.CurrentUser.UserCode, _current.CurrentUser.PasswordText, deviceId);
					var enc = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
					var cred = string.Format("{0} {1}", "Basic", enc);

					request.Headers.Add(string.Format("Authorization: {0}", cred));
					request.Headers.Add(string.Format("Product: {0}", "MF"));
					// The boundary is a new Guid each call; it is quoted in the header and
					// unquoted in the body delimiters.
					request.ContentType = string.Format("multipart/form-data; boundary=\"{0}\"", boundary);

					// 30000 milliseconds, so 30 seconds.
					request.Timeout = 30000;
					request.Method = "POST";

					// The single part is named filename and has no Content-Type; the raw bytes
					// follow its blank line.
					String formdataTemplate = string.Format("--{0}\r\nContent-Disposition: form-data; name=filename\r\n\r\n", boundary);
					byte[] formitembytes = Encoding.UTF8.GetBytes(formdataTemplate);
					byte[] boundarybytes = Encoding.UTF8.GetBytes(string.Format("\r\n--{0}--\r\n", boundary));
					Stream fileStream = new MemoryStream(imageSource); ;
					// Work out length of content
					request.ContentLength = formitembytes.Length + fileStream.Length + boundarybytes.Length;
					using (Stream requestStream = request.GetRequestStream())
					{
						// Write out our post data
						requestStream.Write(formitembytes, 0, formitembytes.Length);
						int bytesRead = 0;
						// Holds at most 4096 bytes. An empty array gives a zero-length buffer, and
						// Read then returns 0, so the loop ends at once.
						byte[] buffer = new byte[Math.Min(4096, (int)fileStream.Length)];
						while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
						{
							requestStream.Write(buffer, 0, bytesRead);
						}
						requestStream.Write(boundarybytes, 0, boundarybytes.Length);
					}
					using (WebResponse response = request.GetResponse())
					using (StreamReader responseReader = new StreamReader(response.GetResponseStream()))
					{
						return responseReader.ReadToEnd();
					}
			}
			catch (Exception ex)
			{
				// Any failure is only logged, including an error status, which makes GetResponse
				// throw a WebException. Callers therefore get an empty string and cannot tell it
				// apart from an empty reply.
				Console.WriteLine("excpetion {0}", ex.Message);
			}
			return string.Empty;
		}
	}
}
