import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('teams: the hub lists the seeded team, New Team offers the new-team form, and a created team opens with its admin', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.goto(app.url + '#/teams');
    await page.getByText('Atlas reviewers').first().waitFor({ timeout: 30000 });
    await page.getByText('New Team', { exact: true }).click();
    await page.locator('input[placeholder="Give your team a name"]').fill('Atlas crew', { timeout: 30000 });
    await page.getByText('Create', { exact: true }).click();
    await page.getByText('Team Admins').waitFor({ timeout: 30000 });
    await page.getByText('Ada Admin').first().waitFor({ timeout: 30000 });
    await page.getByText('Atlas crew').first().waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
