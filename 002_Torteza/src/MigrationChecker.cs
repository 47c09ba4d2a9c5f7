/*
 * A step machine, polled through process(), that prompts players without a profile mail address to
 * issue a transfer key. The step is static and starts at INIT. A saved counter holds either -1,
 * once a mail address has been found, or the number of checks run so far. On the 10th, 15th and
 * 20th check a dialog is shown, and the OK choice opens the account-transfer page. process returns
 * false while work remains and true once it reaches END.
 */
using UnityEngine;

/// <summary>
/// 初回起動時、引き継ぎ促進のためのチェック.
/// </summary>
public static class MigrationChecker
{
	/// <summary>
	/// ステップ.
	/// </summary>
	private enum STEP
	{
		INIT		= 0,
		MAIL_ADDR_CHECK,	// プロフィール情報のメルアドをチェック
		POPUP_CHECK,
		POPUP_DISP,
		POPUP_BRANCH,
		EMPTY_WAIT,
		
		END,
	};

	/// <summary>
	/// 設定値キー.
	/// </summary>
	private const	string			KEY_NAME	= "MIGRATION_COUNT";

	/// <summary>
	/// 現在のステップ.
	/// </summary>
	private static STEP step;
	
	/// <summary>
	/// 処理記述.
	/// </summary>
	/// <returns>終わり/続き</returns>
	public static bool process()
	{
		switch( step )
		{
			/// 初期状態
			case STEP.INIT:

				// A stored -1 ends the check at once, with no profile request.
				if( SyterelPlayerPrefs.GetInt(KEY_NAME, 0) == -1 ) {
					step = STEP.END;
					
				}
				else {
					
					// メールアドレス取得確認
					ConnectMigrationController.GetInstance().RequestGetConnectProfile(true);	// 強制アカウントチェック
					step = STEP.MAIL_ADDR_CHECK;
				}
			break;

			// 終わるチェック
			case STEP.MAIL_ADDR_CHECK:
				// The step stays here, polling each call, until the profile request finishes.
				if( ConnectMigrationController.GetInstance().IsEndRequet() == true )
				{
					string mail = ConnectMigrationController.GetInstance().GetMailAddr();

					if( string.IsNullOrEmpty(mail) == false ) {

						// メールアドレスあり
						// 終わり
						step = STEP.END;
						// Saving -1 makes every later check end at INIT.
						SyterelPlayerPrefs.SetInt(KEY_NAME, -1);
						SyterelPlayerPrefs.Save();
					}
					else {

						// 次ポップアップチェック
						step = STEP.POPUP_CHECK;
					}
				}
			break;

			/// ポップアップ表示条件のチェック
			case STEP.POPUP_CHECK:

				int count = SyterelPlayerPrefs.GetInt(KEY_NAME, 0);
				// For example, a stored 9 becomes 10 and shows the popup, while 11 ends quietly.
				// Counts past 20 keep rising but never match again.
				if( 0 <= count ) count ++;		// -1は、完了しているのでここでそれをチェックしていない。
				if( count == 10 || count == 15  || count == 20 ) {

					step = STEP.POPUP_DISP;
				}
				else {

					// 終わり
					step = STEP.END;
				}

				// The new count is saved whether or not the popup is shown.
				SyterelPlayerPrefs.SetInt(KEY_NAME, count);
				SyterelPlayerPrefs.Save();
				
			break;


			/// ポップアップ表示
			case STEP.POPUP_DISP:
				// While the layout manager reports loading, the step waits and returns false.
				if( Gui.LayoutManager.GetInstance().IsLoading() == true ) {
					break;
				}

				NativeDialogBox.DialogBoxOkCancel("引き継ぎキーの発行はお済みですか？", "アプリ削除・端末修理（水没など）や機種変更・OSアップデートを行われますと、お客様のゲームデータが失われてしまいます。\n\nデータ保全の方法として、あらかじめ引き継ぎキーを発行され、お手元に控えて頂けると、ゲームデータの引き継ぎが可能となります。\nキー発行は、メニュー＞ユーザー設定からいつでも可能です", "キーを発行", "あとで発行");
				step = STEP.POPUP_BRANCH;
			break;

			/// ポップアップからの分岐
			case STEP.POPUP_BRANCH:

				// A result of -1 means no choice has been made yet. A result of 1 opens the
				// transfer-preparation page, and any other result just ends.
				if( NativeDialogBox.getResult() != -1 ) {
					if( NativeDialogBox.getResult() == 1 ) {

						Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.ACCOUNT_TRANSFER_PREPARE));
						step = STEP.END;
					}
					else {
						
						// 終わり
						step = STEP.END;
						break;
					}
				}
			break;

			case STEP.EMPTY_WAIT:
				if( Gui.LayoutManager.GetInstance().IsLoading() == true ) break;

				Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.ACCOUNT_TRANSFER_PREPARE));
				step = STEP.END;
				break;

			// Because step is never reset, every later call returns true.
			case STEP.END:
			default:
				return true;
		}
		
		return false;
	}
}
