import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('graph explorer: opened for seeded nodes, it draws them in its view', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.evaluate(() => { location.hash = '#/graph?uids=C0ntJ4n3D0e00000000001;0rgN0rthw1ndTr4d3rs001'; });
    // Painted pixels inside the visible part of the graph's canvas.
    const painted = () => page.evaluate(() => {
      const c = document.querySelector('.force-graph-container canvas');
      const box = c?.parentElement.parentElement;
      if (!c || !box.clientWidth || !box.clientHeight) return 0;
      const r = devicePixelRatio, w = Math.min(c.width, box.clientWidth * r), h = Math.min(c.height, box.clientHeight * r);
      const d = c.getContext('2d').getImageData(0, 0, w, h).data;
      let n = 0;
      for (let i = 3; i < d.length; i += 4) if (d[i] > 0) n++;
      return n;
    });
    await page.waitForFunction(() => document.querySelector('.force-graph-container canvas'), null, { timeout: 30000 });
    let n = 0;
    for (let i = 0; i < 120 && n < 200; i++) { await page.waitForTimeout(250); n = await painted(); }
    assert.ok(n >= 200, `painted pixels: ${n}`);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
