using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using CarExchangeStorageLib;

namespace ExchangeImportKit
{
    /// <summary>
    /// Turns a script text into exchanges of a storage. One line each:
    /// "&gt; SID data" starts an exchange (hex bytes, spaces free), "&lt; data" gives its expected positive
    /// response, "!Event text" adds a line to the script that the exchange (or, before any exchange, the storage) runs on that event.
    /// </summary>
    internal class ExchangeImporter
    {
        private Func<IExchangeStorage, byte, byte[], byte[], bool, bool> storeExchange;
        // The lines each storage has been given so far, by event: later texts add to them
        private static ConditionalWeakTable<IExchangeStorage, Dictionary<string, string>> storageEvents = new ConditionalWeakTable<IExchangeStorage, Dictionary<string, string>>();

        public ExchangeImporter(Func<IExchangeStorage, byte, byte[], byte[], bool, bool> storeExchange)
        {
            this.storeExchange = storeExchange;
        }

        public bool ImportScript(IExchangeStorage storage, string script)
        {
            byte[] request = null;
            byte[] response = null;
            Dictionary<string, string> events = new Dictionary<string, string>();
            foreach (string rawLine in script.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line[0] == '>')
                {
                    if (request != null && !Store(storage, request, response, events))
                    {
                        return false;
                    }
                    if (request == null)
                    {
                        SetStorageEvents(storage, events);
                    }
                    request = ParseBytes(line.Substring(1));
                    response = null;
                    events = new Dictionary<string, string>();
                    if (request == null || request.Length == 0)
                    {
                        return false;
                    }
                }
                else if (line[0] == '<' && request != null)
                {
                    response = ParseBytes(line.Substring(1));
                    if (response == null)
                    {
                        return false;
                    }
                }
                else if (line[0] == '!' && line.IndexOf(' ') > 1)
                {
                    string name = line.Substring(1, line.IndexOf(' ') - 1);
                    string text = line.Substring(line.IndexOf(' ') + 1);
                    AddLine(events, name, text);
                }
                else
                {
                    return false;
                }
            }
            if (request != null)
            {
                return Store(storage, request, response, events);
            }
            SetStorageEvents(storage, events);
            return true;
        }

        private static void AddLine(Dictionary<string, string> events, string name, string text)
        {
            events[name] = events.ContainsKey(name) ? events[name] + "\n" + text : text;
        }

        private static void SetStorageEvents(IExchangeStorage storage, Dictionary<string, string> events)
        {
            Dictionary<string, string> script = storageEvents.GetOrCreateValue(storage);
            foreach (KeyValuePair<string, string> scriptEvent in events)
            {
                AddLine(script, scriptEvent.Key, scriptEvent.Value);
                storage.SetScriptEventByName(scriptEvent.Key, script[scriptEvent.Key]);
            }
        }

        private bool Store(IExchangeStorage storage, byte[] request, byte[] response, Dictionary<string, string> events)
        {
            byte[] data = new byte[request.Length - 1];
            Array.Copy(request, 1, data, 0, data.Length);
            if (!storeExchange(storage, request[0], data, response, events.Count > 0))
            {
                return false;
            }
            if (events.Count > 0)
            {
                IScriptableExchangeData item = (IScriptableExchangeData)storage.get_Items(storage.count - 1u);
                foreach (KeyValuePair<string, string> scriptEvent in events)
                {
                    item.SetScriptEventByName(scriptEvent.Key, scriptEvent.Value);
                }
            }
            return true;
        }

        private static byte[] ParseBytes(string text)
        {
            string digits = text.Replace(" ", "");
            if (digits.Length % 2 != 0)
            {
                return null;
            }
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(digits.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
                {
                    return null;
                }
            }
            return bytes;
        }
    }
}
