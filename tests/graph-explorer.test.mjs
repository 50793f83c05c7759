import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('graph explorer: opened for seeded nodes, it draws them in its view', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    // The texts drawn on the canvas (the nodes' labels among them).
    await page.evaluate(() => {
      const fillText = CanvasRenderingContext2D.prototype.fillText;
      window.drawnTexts = new Set();
      CanvasRenderingContext2D.prototype.fillText = function (text, ...rest) { drawnTexts.add(text); return fillText.call(this, text, ...rest); };
      location.hash = '#/graph?uids=C0ntJ4n3D0e00000000001;0rgN0rthw1ndTr4d3rs001;F1l3R3p0rtPdf00000001a';
    });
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
    // A file node is labelled with its name (it was the type's, "File").
    await page.waitForFunction(() => drawnTexts.has('Jane Doe'), null, { timeout: 30000 });
    assert.ok(await page.evaluate(() => drawnTexts.has('quarterly-report.pdf')), JSON.stringify(await page.evaluate(() => [...drawnTexts])));
    // The canvas fills the pane under the toolbar (it was 300 px of it).
    const fill = await page.evaluate(() => document.querySelector('.force-graph-container canvas').clientHeight / document.querySelector('.tss-splitview-left').clientHeight);
    assert.ok(fill > 0.9, `canvas height / pane height: ${fill}`);
    // Collapse on a node with no link on screen (it threw KeyNotFound): the one node, fitted at the centre.
    await page.evaluate(() => { document.querySelector('.force-graph-container canvas').id = 'old'; location.hash = '#/graph?uids=0rgN0rthw1ndTr4d3rs001'; });
    await page.waitForFunction(() => document.querySelector('.force-graph-container canvas')?.id === '', null, { timeout: 30000 });
    for (let i = 0, n = 0; i < 120 && n < 200; i++) { await page.waitForTimeout(250); n = await painted(); }
    await page.waitForTimeout(1000);
    const c = await page.locator('.force-graph-container canvas').boundingBox();
    await page.mouse.click(c.x + c.width / 2, c.y + c.height / 2, { button: 'right' });
    await page.getByText('Collapse', { exact: true }).click();
    await page.getByText('No nodes to collapse!').waitFor({ timeout: 10000 });
    // Expand > More options... lists the neighbors' types to pick (it showed an error in their place and counted
    // all 7 links), and its Expand brings them in.
    await page.evaluate(() => drawnTexts.clear());
    await page.mouse.click(c.x + c.width / 2, c.y + c.height / 2, { button: 'right' });
    await page.getByText('Expand', { exact: true }).click();
    await page.getByText('More options...', { exact: true }).click();
    const dialog = page.locator('.tss-modal', { hasText: 'Expand Node' });
    await dialog.getByText('Limit Nodes: 4').waitFor({ timeout: 10000 });
    await dialog.locator('button', { hasText: /^Expand$/ }).click();
    await page.waitForFunction(() => drawnTexts.has('Jane Doe'), null, { timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
