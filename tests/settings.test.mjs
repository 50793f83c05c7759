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

    // A wrong current password is refused with the server's text as it is.
    await page.getByText('Change password', { exact: true }).click();
    await page.getByPlaceholder('Current password').fill('not-my-password');
    for (const box of await page.getByPlaceholder('New password').all()) await box.fill('Fresh-Passw0rd!');
    await page.getByText('Confirm', { exact: true }).click();
    await page.getByText('Unable to change password - The previous password does not match.', { exact: true }).waitFor({ timeout: 30000 });
    await page.reload();
    await page.getByText('Sign out', { exact: true }).waitFor({ timeout: 60000 });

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

test('settings: the preferences show the available and connected apps, and the chat\'s assistant button opens the assistants, where one is renamed', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.goto(app.url + '#/preferences');
    const shown = page.locator('.app-content.is-shown');
    await page.getByText('Available Apps', { exact: true }).first().click({ timeout: 30000 });
    await shown.getByText('Notion', { exact: true }).first().waitFor({ timeout: 30000 });
    await page.getByText('Connected Apps', { exact: true }).first().click();
    await shown.getByText('Configure', { exact: true }).first().waitFor({ timeout: 30000 });

    await page.goto(app.url + '#/');
    // The assistant's picture (none set) is the placeholder, not a broken image.
    await page.waitForFunction(() => document.querySelector('img.chat-profile-on-sidebar')?.naturalWidth > 0, null, { timeout: 30000 });
    await page.locator('.tss-sidebar-command:has(.chat-profile-on-sidebar)').click({ timeout: 30000 });
    await page.locator('.chat-box-container button:has(.fi-rr-settings)').click({ timeout: 30000 });
    const card = shown.locator('.tss-card', { hasText: 'Writing assistant' });
    await card.locator('button:has(.fi-rr-pencil)').click({ timeout: 30000 });
    await page.locator('.tss-modal input').first().fill('Writing helper');
    await page.getByText('Update', { exact: true }).click();
    await page.reload();
    await shown.locator('.tss-card', { hasText: 'Writing helper' }).waitFor({ timeout: 60000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
