import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('teams: the hub lists the seeded team, New Team offers the new-team form, a created team opens with its admin, and a member is added from the list and removed', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.goto(app.url + '#/teams');
    await page.getByText('Atlas reviewers').first().waitFor({ timeout: 30000 });
    // The list fills its column: the team's name is in sight, not cut off under New Team (the list was 100 px).
    const seen = await page.getByText('Atlas reviewers').first().evaluate(e => {
      const r = e.getBoundingClientRect();
      return document.elementFromPoint(r.x + r.width / 2, r.y + r.height / 2) === e;
    });
    assert.ok(seen, 'the team name is in sight');
    await page.getByText('New Team', { exact: true }).click();
    await page.locator('input[placeholder="Give your team a name"]').fill('Atlas crew', { timeout: 30000 });
    await page.getByText('Create', { exact: true }).click();
    await page.getByText('Team Admins').waitFor({ timeout: 30000 });
    await page.getByText('Ada Admin').first().waitFor({ timeout: 30000 });
    await page.getByText('Atlas crew').first().waitFor({ timeout: 30000 });
    // The "Admin" badge shows its icon's glyph.
    assert.notEqual(await page.locator('button', { hasText: /^Admin$/ }).locator('i').first().evaluate(i => getComputedStyle(i, '::before').content), 'none');
    // A new team opens its "Add Users" at once; a member is added there from the list of users, then removed from
    // the Members tab.
    const modal = page.locator('.tss-tutorial-modal-content');
    const add = modal.locator('.rendered-search-result-custom', { hasText: 'Uma User' }).locator('button');
    await add.waitFor({ timeout: 30000 });
    // The list shows the whole row (it had been clipped to 10 px).
    const list = await modal.locator('.search-area').boundingBox(), button = await add.boundingBox();
    assert.ok(button.y + button.height <= list.y + list.height, 'the row is shown whole');
    await add.click();
    await page.getByText('Done', { exact: true }).click();
    await page.getByText('2 members').waitFor({ timeout: 30000 });
    const row = page.locator('.rendered-search-result-custom', { hasText: 'Uma User' });
    await row.waitFor({ timeout: 30000 });
    await row.locator('button:has(.fi-rr-delete)').click();
    await page.getByText('Ok', { exact: true }).click();
    await page.getByText('1 member', { exact: true }).waitFor({ timeout: 30000 });
    assert.equal(await row.count(), 0);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
