import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('apps: Connect on an available app ends at the free plan\'s upgrade prompt; the inbox lists the seeded emails', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');

    await page.goto(app.url + '#/spaces/connect-apps');
    const card = page.locator('button:visible', { has: page.getByText('Google Drive', { exact: true }) });
    await card.getByText('Connect', { exact: true }).first().click({ timeout: 30000 });
    await page.getByText(/^Get \w+ Pro$/).first().waitFor({ timeout: 30000 });
    assert.equal(await page.getByText("It's great to have you as a customer", { exact: false }).count(), 0);

    await page.goto(app.url + '#/inboxes');
    const content = page.locator('.app-content.is-shown');
    await content.getByText('Kick-off meeting').first().waitFor({ timeout: 30000 });
    await content.getByText('Contract dates').first().waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
