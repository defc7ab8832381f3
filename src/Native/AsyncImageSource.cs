/*
 * Builds NotifyTaskCompletion wrappers that pair an image-loading task with a fallback image. The
 * string overload parses the URI and passes it to the Uri overload. That overload starts a cached
 * remote-image task and uses an embedded resource as the default.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evtetro.WMS.Native
{
	public static class AsyncImageSource
	{
		public static NotifyTaskCompletion<ImageSource> FromTask(Task<ImageSource> task, ImageSource defaultSource)
		{
			return new NotifyTaskCompletion<ImageSource>(task, defaultSource);
		}

		public static NotifyTaskCompletion<ImageSource>FromUriAndResource(string uri, string resource)
		{
			return FromUriAndResource(new Uri(uri), resource);
		}

		public static NotifyTaskCompletion<ImageSource> FromUriAndResource(Uri uri, string resource)
		{
			var task = Task.Run<ImageSource>(() => new UriImageSource
			                          {
				                          Uri = uri,
										  CachingEnabled = true,
										  CacheValidity = new TimeSpan(5,0,0,0)
									  });
			var defaultSource = ImageSource.FromResource(resource);
			return FromTask(task, defaultSource);
		}
	}
}
