import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start } from './helpers.mjs';

test('the start shows the sign-in screen', async () => {
  const app = await start();
  try {
    await app.page.goto(app.url);
    await app.page.getByText('Sign In', { exact: true }).first().waitFor({ timeout: 60000 });
    assert.ok(await app.page.locator('.signin-email').count() > 0);
  } finally {
    await app.stop();
  }
});
