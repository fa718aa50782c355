/*
 * Text box that swallows every left-button-down message, so clicking neither focuses nor captures
 * it; all other messages reach the base handler.
 */
using System.Windows.Forms;

namespace TimeCalc
{
    class TextboxNoFocus : TextBox
    {
        private const int WM_LBUTTONDOWN = 0x201;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LBUTTONDOWN)
            {
                // ここではフォーカスの移動を行わない

                // 親のWndProcを呼ばないので、
                // LBUTTONDOWNでのマウスキャプチャ等を行わない

                // システムにメッセージを渡さないために、ここで処理を終了
                return;
            }

            base.WndProc(ref m);
        }
    }
}
