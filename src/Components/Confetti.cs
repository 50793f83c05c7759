/*
 * Fires confetti bursts by passing options to the page's global JavaScript confetti function
 * through inline script, each time waiting until the component is mounted. FireAt aims one burst
 * at the component's centre, while FirePride streams particles in from both screen edges.
 */
using H5;
using H5.Core;
using static H5.Core.dom;
using TNT;
using Tesserae;

namespace Mosaik.Components {
    public static class Confetti {
        public static void FireAt(IComponent component) { 
            component.Render().WhenMounted(
                () =>
                    {
                        var rect = ((dom.Element)component.Render()).getBoundingClientRect().As<DOMRect>();

                        // The origin is a fraction of the viewport: a rect at left 100 and width
                        // 200 in a 1000 px wide window gives (100 + 100) / 1000 = 0.2.
                        var xPos = (rect.left + (rect.width/2)) / window.innerWidth;
                        var yPos = (rect.top + (rect.height/2)) / window.innerHeight;

                        int myZIndex = 9999;

                        // The {0}, {1} and {2} placeholders receive xPos, yPos and myZIndex when
                        // the script is emitted.
                        Script.Write(@"
            var options = {origin:{x:{0},y:{1}}, zIndex:{2}, ticks:100, startVelocity:20, particleCount:100, spread:70, disableForReducedMotion:true};

            confetti(options);
            ", xPos, yPos, myZIndex);
                    }
                );
        }

        public static void FirePride(IComponent component) {
            component.Render().WhenMounted(
                () => {
                    // Each animation frame fires two particles from the left edge angled right and
                    // two from the right edge angled left. The frame reschedules itself until 500
                    // ms have passed.
                    Script.Write(@"
                    var end = Date.now() + (500);

                    (function frame() {
                      confetti({
                        particleCount: 2,
                        angle: 60,
                        spread: 45,
                        origin: { x: 0 },
                        zIndex:9999,
                    });
                      confetti({
                        particleCount: 2,
                        angle: 120,
                        spread: 45,
                        origin: { x: 1 },
                        zIndex:9999,
                      });

                      if (Date.now() < end) {
                        requestAnimationFrame(frame);
                      }
                    }());
                    ");

                });
        }

    }
}
