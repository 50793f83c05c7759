import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('search: a query typed in the home search box lists the matching seeded nodes (on the free plan, those matching only in a file\'s text are counted as locked), and a filter from its suggestions narrows them', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    const box = page.locator('input[placeholder="Type a filter or search..."]').first();
    await box.waitFor({ timeout: 30000 });
    // Home is drawn twice at start, and a replaced page stays in the DOM for a moment: type once it has gone.
    await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1);
    await box.fill('parser');
    await box.press('Enter');
    const titles = page.locator('.rendered-search-result-title');
    for (const t of ['parser.py', 'Parser review'])
      await titles.filter({ hasText: t }).first().waitFor({ timeout: 30000 });
    // README.md and meeting-notes.txt hold the word only in their text.
    await page.getByText('Unlock 2 more results when you upgrade to Pro').first().waitFor({ timeout: 30000 });
    for (const t of ['atlas-logo.png', 'README.md', 'meeting-notes.txt'])
      assert.equal(await titles.filter({ hasText: t }).count(), 0);


    // A filter picked from the box's suggestions narrows the search: Images keeps only the image.
    await page.reload();
    await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 60000 });
    await box.fill('images');
    await page.locator('.search-box-results-container-parent').getByText('Images', { exact: true }).first().click({ timeout: 30000 });
    await box.fill('atlas');
    await box.press('Shift+Enter');
    const shown = page.locator('.app-content.is-shown .rendered-search-result-title');
    await shown.filter({ hasText: 'atlas-logo.png' }).waitFor({ timeout: 30000 });
    await page.waitForTimeout(1000);
    assert.deepEqual(await shown.allInnerTexts(), ['atlas-logo.png']);

    // The box's own list: a result picked with the keyboard (Down selects the last row, Enter opens it) opens the node.
    await box.fill('');
    await box.pressSequentially('atlas', { delay: 100 });
    const list = page.locator('.search-box-results-container-parent');
    await list.locator('.rendered-search-result-title', { hasText: 'atlas-logo.png' }).waitFor({ timeout: 30000 });
    await box.press('ArrowDown');
    const picked = list.locator('.rendered-search-result-active .rendered-search-result-title');
    await picked.waitFor({ timeout: 10000 });
    const name = (await picked.innerText()).trim();
    await box.press('Enter');
    await page.locator('.tss-modal', { hasText: name }).waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
