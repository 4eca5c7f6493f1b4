// Stand-in for the ZenFulcrum Embedded Browser store asset: no page is rendered; it keeps what each page function was handed and lets the page call the registered functions.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public delegate void JSFunction(JSONNode args);

    public class Browser : MonoBehaviour
    {
        /// <summary>Per page function, the arguments of its last call as a JSON array.</summary>
        public Dictionary<string, string> lastCalls = new Dictionary<string, string>();
        private Dictionary<string, JSFunction> _functions = new Dictionary<string, JSFunction>();

        public void CallFunction(string name, params JSONNode[] arguments)
        {
            lastCalls[name] = "[" + string.Join(", ", arguments.Select(a => a.AsJSON)) + "]";
        }

        /// <summary>Registering a name again replaces its callback.</summary>
        public void RegisterFunction(string name, JSFunction callback)
        {
            _functions[name] = callback;
        }

        /// <summary>Host-facing: the page calls a registered function with string arguments.</summary>
        public void PageCall(string function, params string[] args)
        {
            _functions[function](new JSONNode(args.Select(a => (JSONNode)a).ToList()));
        }
    }

    /// <summary>A value handed between page and program: a string, a number or an array of values.</summary>
    public class JSONNode
    {
        private readonly string _value;
        private readonly bool _isString;
        private readonly List<JSONNode> _items;

        private JSONNode(string value, bool isString)
        {
            _value = value;
            _isString = isString;
        }

        internal JSONNode(List<JSONNode> items)
        {
            _items = items;
        }

        public JSONNode this[int index]
        {
            get { return _items[index]; }
        }

        internal string AsJSON
        {
            get { return _isString ? JsonConvert.ToString(_value) : _value; }
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(value, true);
        }

        public static implicit operator JSONNode(int value)
        {
            return new JSONNode(value.ToString(CultureInfo.InvariantCulture), false);
        }

        public static implicit operator JSONNode(float value)
        {
            return new JSONNode(value.ToString("R", CultureInfo.InvariantCulture), false);
        }

        public static explicit operator string(JSONNode node)
        {
            return node._value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
