import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('node view: a seeded markdown file shows its name and rendered content; a PDF is drawn and searchable; a collection hides and shows its filters', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/node/F1l3R34dm3Md0000000001');
    await page.locator('.node-card-header-title', { hasText: 'README.md' }).first().waitFor({ timeout: 30000 });
    await page.locator('h1', { hasText: 'Project Atlas' }).first().waitFor({ timeout: 30000 });
    assert.ok(await page.getByText('A small project shared with Northwind Traders.').first().isVisible());

    // A PDF goes through the page's pdf.js viewer: its text is drawn, and finding in it counts matches.
    await page.goto(app.url + '#/node/F1l3R3p0rtPdf00000001a');
    await page.locator('.pdfViewer .textLayer', { hasText: 'Northwind revenue' }).first().waitFor({ timeout: 30000 });
    await page.locator('input[placeholder="Find in document..."]').fill('revenue');
    await page.keyboard.press('Enter');
    await page.getByText('1 match', { exact: true }).waitFor({ timeout: 10000 });

    // A collection lists what it holds; the filter button of its search box hides the filters and shows them again.
    await page.goto(app.url + '#/node/C0ll3ct10nK1ck0ff0001a');
    await page.getByText('Parsed Document').first().waitFor({ timeout: 30000 });
    const filters = page.locator('.facets-bar');
    await filters.waitFor({ timeout: 30000 });
    const toggle = page.locator('button:has(i.search-box-font-icon.fi-rr-filter)');
    await toggle.click();
    await filters.waitFor({ state: 'hidden', timeout: 5000 });
    await toggle.click();
    await filters.waitFor({ timeout: 5000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
