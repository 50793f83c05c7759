import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('spaces: the seeded spaces are listed, and opening one shows its content', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');

    await page.goto(app.url + '#/spaces');
    const content = page.locator('.app-content.is-shown');
    await content.getByText('Everything on Northwind').first().waitFor({ timeout: 30000 });
    await content.getByText('Project Atlas').first().click();
    await content.getByText('meeting-notes.txt').first().waitFor({ timeout: 30000 });
    assert.match(page.url(), /#\/spaces\/space\?uid=Sp4c3Pr0j3ctAtl4s0001a/);
    assert.ok(await page.getByText('README.md').count() > 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
