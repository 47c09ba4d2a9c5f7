using UnityEngine;
using System.Collections.Generic;

public class NativeBaseScene : MonoBehaviour {

	/// <summary>
	/// GETパラメータ.
	/// </summary>
	protected Dictionary<string, string>	getParams = new Dictionary<string, string>();


	public virtual void Destroy() {
	}

	/// <summary>
	/// GETパラメータの設定.
	/// </summary>
	/// <param name="param">Parameter.</param>
	public void SetParams(Dictionary<string, string> param) {
		foreach(KeyValuePair<string, string> keyValue in param) {
			// Uses Add, so a key that is already stored throws instead of being replaced.
			getParams.Add(keyValue.Key, keyValue.Value);
		}
	}

	/// <summary>
	/// GETパラメータの取得.
	/// </summary>
	/// <returns>The parameter int.</returns>
	/// <param name="key">Key.</param>
	/// <param name="def">Def.</param>
	protected int GetParamInt(string key, int def) {
		int result;
		// A value that is missing or not an integer gives the default.
		if(getParams.ContainsKey(key) && int.TryParse(getParams[key] , out result)) {
			return result;
		}
		return def;
	}

	/// <summary>
	/// GETパラメータの取得.
	/// </summary>
	/// <returns>The parameter string.</returns>
	/// <param name="key">Key.</param>
	/// <param name="def">Def.</param>
	protected string GetParamString(string key, string def) {
		if(getParams.ContainsKey(key)) {
			return getParams[key];
		}
		return def;
	}
}
