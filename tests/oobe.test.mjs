import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, signIn } from './helpers.mjs';

test('first-run setup: an admin of a workspace not set up yet goes through the setup to home, and it does not come back', async () => {
  const app = await start(['--OOBECompleted', 'false']);
  const { page } = app;
  try {
    await page.goto(app.url);
    await page.locator('.signin-email').first().waitFor({ timeout: 60000 });
    await signIn(page, 'admin', 'admin-password');
    await page.waitForURL(/#\/admin\/initial-setup/, { timeout: 60000 });
    await page.getByText("Let's start").click({ timeout: 30000 });
    await page.getByText('Engineering', { exact: true }).click();
    await page.getByText('Continue', { exact: true }).click();
    // A blank workspace name keeps the setup on its step.
    const name = page.getByPlaceholder('Workspace Name');
    await name.fill('');
    await page.getByText('Continue', { exact: true }).click();
    await page.waitForTimeout(500);
    assert.ok(await page.getByText('Personalize your Workspace').isVisible());
    await name.fill('Atlas');
    await page.getByText('Continue', { exact: true }).click();
    await page.getByPlaceholder('Email').first().pressSequentially('new.teammate@atlas.example');
    await page.getByText('Send invites').click();
    await page.getByText('Invite sent to new.teammate@atlas.example').waitFor({ timeout: 30000 });
    await page.locator('button', { hasText: 'Enable AI Assistant' }).click();
    await page.getByText('Not now...', { exact: true }).click({ timeout: 30000 });
    await page.getByText('Go to my workspace').click();
    await page.getByText('Favorites').first().waitFor({ timeout: 30000 });

    // The reload keeps the admin signed in, under the new workspace name.
    await page.reload();
    await page.getByText('Favorites').first().waitFor({ timeout: 60000 });
    await page.locator('.tss-sidebar').getByText('Atlas', { exact: true }).first().waitFor({ timeout: 30000 });
    assert.equal(await page.locator('.signin-email').count(), 0);
    await page.waitForTimeout(2000);
    assert.match(page.url(), /#\/home/);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
