// Stand-in for the Tesserae UI library: a short message that shows in a corner of the page and fades away.
using System;
using System.Collections.Generic;
using static H5.Core.dom;

namespace Tesserae
{
    public sealed class Toast
    {
        public enum Position { TopRight, TopCenter, TopLeft, BottomRight, BottomCenter, BottomLeft }

        public static Position DefaultPosition { get; set; } = Position.TopRight;

        private static readonly Dictionary<Position, HTMLElement> Containers = new Dictionary<Position, HTMLElement>();

        private TimeSpan _duration = TimeSpan.FromSeconds(5);
        private Position _position = DefaultPosition;

        public Toast Duration(TimeSpan duration)
        {
            _duration = duration;
            return this;
        }

        // With one text it is the message; with two, a title and a message.
        public void Success(string titleOrMessage, string message = null) => Show("success", "#107c10", titleOrMessage, message);
        public void Information(string titleOrMessage, string message = null) => Show("information", "var(--tss-primary-background-color, #0078d4)", titleOrMessage, message);
        public void Warning(string titleOrMessage, string message = null) => Show("warning", "#d39300", titleOrMessage, message);
        public void Error(string titleOrMessage, string message = null) => Show("error", "var(--tss-danger-background-color, #d13438)", titleOrMessage, message);

        private void Show(string type, string color, string titleOrMessage, string message)
        {
            var title = message == null ? null : titleOrMessage;
            var text = message ?? titleOrMessage;

            var toast = document.createElement("div");
            toast.className = "tss-toast tss-toast-" + type;
            var s = toast.style;
            s.setProperty("background", "var(--tss-default-background-color, #fff)");
            s.setProperty("color", "var(--tss-default-foreground-color, #222)");
            s.setProperty("border-left", "4px solid " + color);
            s.setProperty("box-shadow", "0 4px 16px rgba(0,0,0,.18)");
            s.setProperty("border-radius", "4px");
            s.setProperty("padding", "10px 14px");
            s.setProperty("margin", "6px");
            s.setProperty("min-width", "240px");
            s.setProperty("max-width", "420px");
            s.setProperty("white-space", "pre-wrap");
            s.setProperty("cursor", "pointer");
            s.setProperty("pointer-events", "auto");
            s.setProperty("transition", "opacity .4s");

            if (!string.IsNullOrEmpty(title))
            {
                var t = document.createElement("div");
                t.className = "tss-toast-title";
                t.style.setProperty("font-weight", "600");
                t.textContent = title;
                toast.appendChild(t);
            }
            var m = document.createElement("div");
            m.className = "tss-toast-message";
            m.textContent = text ?? "";
            toast.appendChild(m);

            ContainerFor(_position).appendChild(toast);

            var closed = false;
            void Close()
            {
                if (closed) return;
                closed = true;
                toast.style.setProperty("opacity", "0");
                window.setTimeout(_ => toast.remove(), 400);
            }
            toast.addEventListener("click", Close);
            window.setTimeout(_ => Close(), _duration.TotalMilliseconds);
        }

        private static HTMLElement ContainerFor(Position position)
        {
            if (Containers.TryGetValue(position, out var existing) && existing.parentElement != null) return existing;
            var c = document.createElement("div");
            c.className = "tss-toast-container tss-toast-" + position.ToString().ToLowerInvariant();
            var s = c.style;
            s.setProperty("position", "fixed");
            s.setProperty("z-index", "10000");
            s.setProperty("display", "flex");
            s.setProperty("flex-direction", "column");
            s.setProperty("pointer-events", "none");
            var top = position <= Position.TopLeft;
            s.setProperty(top ? "top" : "bottom", "12px");
            switch (position)
            {
                case Position.TopRight:
                case Position.BottomRight:
                    s.setProperty("right", "12px");
                    s.setProperty("align-items", "flex-end");
                    break;
                case Position.TopLeft:
                case Position.BottomLeft:
                    s.setProperty("left", "12px");
                    s.setProperty("align-items", "flex-start");
                    break;
                default:
                    s.setProperty("left", "50%");
                    s.setProperty("transform", "translateX(-50%)");
                    s.setProperty("align-items", "center");
                    break;
            }
            document.body.appendChild(c);
            Containers[position] = c;
            return c;
        }
    }
}
