// Stand-in for the Tesserae UI library: a small modal asking the user to confirm (Ok / Cancel / Yes / No).
using System;
using System.Threading.Tasks;

namespace Tesserae
{
    public class Dialog
    {
        public enum Response { Ok = 1, OK = Ok, OkSubmit = Ok, Cancel = 2, Yes = 3, Positive = Yes, No = 4, Custom1 = 5 }

        private readonly Modal _modal;
        private readonly bool _destructive;

        public Dialog(IComponent content = null, IComponent title = null, bool canBeClosed = false, bool destructive = false)
        {
            _destructive = destructive;
            _modal = new Modal(title).Class("tss-dialog");
            _modal.CanLightDismiss = canBeClosed;
            _modal.ShowCloseIcon = canBeClosed;
            if (content != null) _modal.Content(content);
        }

        public Dialog(string title, bool destructive = false) : this(null, new TextBlock(title).SemiBold().Medium(), false, destructive) { }

        public Modal Modal => _modal;

        public Dialog Content(IComponent content) { _modal.Content(content); return this; }
        public Dialog Title(IComponent title) { _modal.SetHeader(title); return this; }
        public Dialog Dark() { _modal.Dark(); return this; }
        public void Hide() => _modal.Hide();

        private Button Make(string text, bool primary, Func<Button, Button> transform, Action then)
        {
            var b = new Button(text);
            if (primary) { if (_destructive) b.Danger(); else b.Primary(); }
            if (transform != null) b = transform(b);
            b.OnClick(() => { then?.Invoke(); _modal.Hide(); });
            return b;
        }

        private void Show(params Button[] buttons)
        {
            _modal.SetFooterCommands(new Stack(Stack.Orientation.Horizontal).Class("tss-dialog-buttons").Children(buttons));
            _modal.Show();
        }

        public void Ok(Action onOk = null, Func<Button, Button> transformOk = null) => Show(Make("Ok", true, transformOk, onOk));

        public void OkCancel(Action onOk = null, Action onCancel = null, Func<Button, Button> transformOk = null, Func<Button, Button> transformCancel = null)
            => Show(Make("Cancel", false, transformCancel, onCancel), Make("Ok", true, transformOk, onOk));

        public void OkCancel(Action ok, Action cancel, Func<Button, Button> convertOkBtn, Func<Button, Button> convertCancelBtn, bool focusOk = false)
            => OkCancel(ok, cancel, convertOkBtn, convertCancelBtn);

        public void OkCancel(Action onOk, Func<Button, Button> primaryAction) => OkCancel(onOk, null, primaryAction);

        public void YesNo(Action onYes = null, Action onNo = null, Func<Button, Button> transformYes = null, Func<Button, Button> transformNo = null)
            => Show(Make("No", false, transformNo, onNo), Make("Yes", true, transformYes, onYes));

        private Task<Response> Ask(Func<TaskCompletionSource<Response>, Button[]> buttons)
        {
            var tcs = new TaskCompletionSource<Response>();
            _modal.OnHide(() => tcs.TrySetResult(Response.Cancel));
            Show(buttons(tcs));
            return tcs.Task;
        }

        public Task<Response> OkAsync(Func<Button, Button> transformOk = null)
            => Ask(tcs => new[] { Make("Ok", true, transformOk, () => tcs.TrySetResult(Response.Ok)) });

        public Task<Response> OkCancelAsync(Func<Button, Button> ok = null, Func<Button, Button> transformCancel = null)
            => Ask(tcs => new[] { Make("Cancel", false, transformCancel, () => tcs.TrySetResult(Response.Cancel)), Make("Ok", true, ok, () => tcs.TrySetResult(Response.Ok)) });

        public Task<Response> YesNoAsync(Func<Button, Button> transformYes = null, Func<Button, Button> transformNo = null)
            => Ask(tcs => new[] { Make("No", false, transformNo, () => tcs.TrySetResult(Response.No)), Make("Yes", true, transformYes, () => tcs.TrySetResult(Response.Yes)) });
    }
}
