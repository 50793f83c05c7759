import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('node view: opening a seeded markdown file shows its renderer with the file name and the rendered content', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/node/F1l3R34dm3Md0000000001');
    await page.locator('.node-card-header-title', { hasText: 'README.md' }).first().waitFor({ timeout: 30000 });
    await page.locator('h1', { hasText: 'Project Atlas' }).first().waitFor({ timeout: 30000 });
    assert.ok(await page.getByText('A small project shared with Northwind Traders.').first().isVisible());
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
