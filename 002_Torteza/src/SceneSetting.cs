/*
 * Opens the inheriting dialog as soon as the scene starts. The prefab is added to the shared
 * dialog base, the base opens after a brief wait, and its open callback starts the dialog after a
 * second brief wait.
 */
using System.Collections;
using UnityEngine;

public class SceneSetting : MonoBehaviour {
	
	public GameObject inheritingDialog;
	
	GameObject dialogBase;
	SephiDialogBase m_SephiDialogBase;
	SephiDialogInheriting m_SephiDialogInheriting;
	
	IEnumerator Start () {
		dialogBase = SephiNguiRoot.getDialogBase ();
		m_SephiDialogBase = dialogBase.GetComponent<SephiDialogBase> ();
		
		GameObject clone = m_SephiDialogBase.AddPrefab (inheritingDialog);
		m_SephiDialogInheriting =	clone.GetComponent<SephiDialogInheriting> ();

		yield return new WaitForSeconds(0.001f);
		m_SephiDialogBase.Open (512, new EventDelegate (addInheritingDialog));
	}
	
	void addInheritingDialog(){
		StartCoroutine (addInheritingDialogDlay ());
	}
	
	IEnumerator addInheritingDialogDlay(){
		yield return new WaitForSeconds(0.001f);
		m_SephiDialogInheriting.StartDialog ();
	}
}
