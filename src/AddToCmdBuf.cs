/*
 * On Awake, hands itself to config, then turns its own Renderer off.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[ExecuteInEditMode]
public class AddToCmdBuf : MonoBehaviour {

	public CmdBufConfig config;

	private void Awake() {
		config.Add(this);

		GetComponent<Renderer>().enabled = false;
	}
}
