import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('settings: the account page saves a changed name, and signing out returns to sign-in for good', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');

    // The footer's settings command (the Apps section has primary commands with the same icon).
    await page.locator('.tss-sidebar-command:not(.tss-sidebar-command-primary):has(.fi-rr-settings)').click();
    await page.getByText('Account', { exact: true }).first().click();
    await page.getByText('Sign out', { exact: true }).waitFor({ timeout: 30000 });
    const first = page.locator('.tss-label-content input').first();
    assert.equal(await first.inputValue(), 'Uma');
    await first.fill('Ursula');
    await first.press('Tab');
    await page.waitForTimeout(1500);

    await page.reload();
    await page.getByText('Sign out', { exact: true }).waitFor({ timeout: 60000 });
    assert.equal(await first.inputValue(), 'Ursula');

    await page.getByText('Sign out', { exact: true }).click();
    await page.locator('.signin-email').first().waitFor({ timeout: 30000 });
    await page.reload();
    await page.locator('.signin-email').first().waitFor({ timeout: 60000 });
    assert.equal(await page.getByText('Sign out', { exact: true }).count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
