import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('AI chat: a message sent from the chat view gets the server\'s reply', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    // The chat opens from the assistant's command in the sidebar.
    await page.locator('.tss-sidebar-command:has(.chat-profile-on-sidebar)').click();
    const box = page.getByPlaceholder('Type your message here');
    await box.fill('What is Project Atlas?');
    await box.press('Enter');
    await page.getByText('No AI model runs on this stand-in server').first().waitFor({ timeout: 30000 });
    assert.ok(await page.getByText('What is Project Atlas?').count() >= 1);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
