import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('clipboard: the history lists the user\'s own entries, and the images and text filters narrow it; a copied page\'s links open in a new tab', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    const shown = page.locator('.app-content.is-shown');
    const count = async route => {
      await page.evaluate(r => { location.hash = r; }, route);
      await page.waitForTimeout(500);
      await shown.getByText(/^\d+ results?$/).first().waitFor({ timeout: 30000 });
      await page.waitForTimeout(1000);
      return shown.getByText(/^\d+ results?$/).first().innerText();
    };
    assert.equal(await count('#/clipboard'), '3 results');
    await shown.getByText('Northwind contract: twelve months', { exact: false }).first().waitFor();
    // An entry's menu offers Copy and Delete once each.
    await shown.getByText('Northwind contract: twelve months', { exact: false }).first().click({ button: 'right' });
    await page.getByText('Copy Text', { exact: true }).waitFor({ timeout: 15000 });
    assert.equal(await page.getByText('Copy', { exact: true }).count(), 1);
    assert.equal(await page.getByText('Delete', { exact: true }).count(), 1);
    await page.keyboard.press('Escape');
    assert.equal(await shown.getByText('Parser review moved to Friday, 14:00.').count(), 0);
    assert.equal(await count('#/clipboard?filter=images'), '1 result');
    assert.equal(await count('#/clipboard?filter=text'), '2 results');
    // A copied page is shown from its HTML, its links opening in a new tab.
    const link = shown.frameLocator('iframe').getByText('docs.example/csv');
    assert.equal(await link.getAttribute('target', { timeout: 30000 }), '_blank');
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
