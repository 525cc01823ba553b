/*
 * Sends analytics events to a configured HTTP endpoint as JSON POST requests. Init stores the
 * event factory, SetSuperProperties keeps a copy of shared properties stamped with the user id,
 * and Track builds an event from a name and properties through the factory. Only events
 * implementing IAnalyticsEventPostHog are sent; they get the API key, super properties and user id
 * before being serialized and posted without waiting for a response.
 */
using System;
using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.Networking;

namespace LansaLix.Analytics
{
	public class AnalyticsProviderPostHog : IAnalyticsProvider
	{
		private string _userId;
		private string _endpoint;
		private string _apiKey;
		private IAnalyticsEventFactory _analyticsEventFactory;
		private AnalyticsProps _superProps = new AnalyticsProps();

		public AnalyticsProviderPostHog(string endpoint, string apiKey, string userId)
		{
			_endpoint = endpoint;
			_apiKey = apiKey;
			_userId = userId;
		}
		
		public void Init(IAnalyticsEventFactory analyticsEventFactory)
		{
			_analyticsEventFactory = analyticsEventFactory;
		}

		public void SetSuperProperties(AnalyticsProps properties)
		{
			// Copying means later edits to the caller's set don't reach events; any distinct_id
			// the caller supplied is replaced by the user id.
			_superProps = new AnalyticsProps(properties);
			
			_superProps["distinct_id"] = new AnalyticsValueString(_userId);
		}


		public AnalyticsProps GetSuperProperties()
		{
			return new AnalyticsProps(_superProps);
		}

		public void Track(string eventName, AnalyticsProps properties)
		{
			// A null event from the factory, or one not implementing IAnalyticsEventPostHog, is
			// dropped without a log.
			var analyticsEvent = _analyticsEventFactory.Generate(eventName, properties);
			if (analyticsEvent != null)
			{
				if (analyticsEvent is IAnalyticsEventPostHog analyticsEventPostHog)
				{
					analyticsEventPostHog.SetApiKey(_apiKey);
					analyticsEventPostHog.SetSuperProperties(_superProps);
					analyticsEventPostHog.SetDistinctId(_userId);
					SendRequest(analyticsEventPostHog);
				}
			}
		}

		public void Shutdown()
		{

		}

		public void Update()
		{
		}

		private void AddSuperProperties(Dictionary<string, System.Object> postHogProperties)
		{
			foreach (var keyAndValue in _superProps)
			{
				// Dictionary.Add throws ArgumentException if the target already holds a key of the
				// same name.
				postHogProperties.Add(keyAndValue.Key, ConvertAnalyticsValue(keyAndValue.Value));
			}
		}

		private static Dictionary<string, System.Object> ConvertAnalyticsProps(AnalyticsProps analyticsProps)
		{
			var propDictionary = new Dictionary<string, System.Object>();

			foreach (var keyAndValue in analyticsProps)
			{
				propDictionary.Add(keyAndValue.Key, ConvertAnalyticsValue(keyAndValue.Value));
			}

			return propDictionary;
		}

		private static System.Object ConvertAnalyticsValue(AnalyticsValue analyticsValue)
		{
			// Accessors are tried in a fixed order and the first returning true wins, so a type
			// overriding both AsString and AsInt comes back as a string; null or a type with no
			// override trips the assert and yields null.
			if (analyticsValue != null)
			{
				if (analyticsValue.AsString(out string stringValue))
				{
					return stringValue;
				}

				if (analyticsValue.AsInt(out int intValue))
				{
					return intValue;
				}

				if (analyticsValue.AsDouble(out double doubleValue))
				{
					return doubleValue;
				}

				if (analyticsValue.AsFloat(out float floatValue))
				{
					return floatValue;
				}

				if (analyticsValue.AsBool(out bool boolValue))
				{
					return boolValue;
				}

				if (analyticsValue.AsDate(out DateTime dateTimeValue))
				{
					return dateTimeValue;
				}

				if (analyticsValue.AsList(out List<AnalyticsValue> listValue))
				{
					// Elements are returned as AnalyticsValue objects and are not converted in
					// turn.
					return listValue;
				}
			}

			Log.Assert(false, LogGroups.Analytics, $"Unknown analytics value type for: {(analyticsValue != null ? analyticsValue.GetType().ToString() : "null")}");
			return null;
		}

		private void SendRequest(IAnalyticsEventPostHog analyticsEvent)
		{
			var request = new UnityWebRequest(_endpoint, "POST");
			// JsonUtility serializes the event object's serializable fields, and the text is sent
			// as UTF-8.
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(analyticsEvent)))
			{
				contentType = "application/json"
			};
			// The request runs asynchronously: Track returns at once, and AfterRequestHandler runs
			// on completion whatever the outcome.
			request.SendWebRequest().completed += (async) => { AfterRequestHandler(request); };
		}

		private void AfterRequestHandler(UnityWebRequest request)
		{
		
		}
	}
}
