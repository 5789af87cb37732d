// Stand-in for MvvmCross 3 Json plugin, on the real Newtonsoft.Json: loading registers an IMvxJsonConverter.
// It needs no platform part.
using System;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Plugins;
using Newtonsoft.Json;

namespace Cirrious.MvvmCross.Plugins.Json
{
	public interface IMvxJsonConverter
	{
		string SerializeObject(object toSerialise);
		T DeserializeObject<T>(string inputText);
	}

	public class MvxJsonConverter : IMvxJsonConverter
	{
		public string SerializeObject(object toSerialise)
		{
			// This stub passes no serializer settings, so Json.NET defaults apply; the MvvmCross
			// converter supplies its own JsonSerializerSettings.
			return JsonConvert.SerializeObject(toSerialise);
		}

		public T DeserializeObject<T>(string inputText)
		{
			return JsonConvert.DeserializeObject<T>(inputText);
		}
	}

	public class PluginLoader : MvxPluginLoader
	{
		public static readonly PluginLoader Instance = new PluginLoader();

		protected override bool HasPlatformPart
		{
			get { return false; }
		}

		protected override void LoadCore()
		{
			Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
		}
	}
}
