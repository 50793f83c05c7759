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
    // A key typed while the box's list is drawn counts too: the list and Enter take the whole text.
    await box.click();
    // The pointer rests where the list is drawn: a row drawn under it is not picked, and keys typed fast still count.
    await page.mouse.move(600, 120);
    const drawn = page.waitForResponse(r => r.url().includes('/api/search') && r.request().postData().includes('"Value":"parse"'));
    await box.pressSequentially('parse');
    await drawn;
    await page.waitForTimeout(150);
    await page.keyboard.press('r');
    await page.locator('.search-box-results-container-parent').getByText('Search for parser', { exact: true }).waitFor({ timeout: 30000 });
    await box.press('Enter');
    const titles = page.locator('.rendered-search-result-title');
    for (const t of ['parser.py', 'Parser review'])
      await titles.filter({ hasText: t }).first().waitFor({ timeout: 30000 });
    // Files that hold the word only in their text (README.md, meeting-notes.txt ...) are counted, not listed.
    await page.getByText('Unlock 3 more results when you upgrade to Pro').first().waitFor({ timeout: 30000 });
    for (const t of ['atlas-logo.png', 'README.md', 'meeting-notes.txt'])
      assert.equal(await titles.filter({ hasText: t }).count(), 0);
    // Home is drawn again once the settings are loaded: the box is used after that.
    const reload = async () => {
      await page.reload();
      await page.waitForLoadState('networkidle');
      await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 60000 });
    };

    // A row lit by the pointer belongs to the text it was drawn for: a new word entered at once is searched.
    await reload();
    await box.click();
    await box.pressSequentially('parse');
    const list = page.locator('.search-box-results-container-parent');
    await list.locator('.rendered-search-result', { hasText: 'Parser review' }).first().hover({ timeout: 30000 });
    await list.locator('.rendered-search-result-active', { hasText: 'Parser review' }).waitFor({ timeout: 10000 });
    // The box lets keys go by for 50 ms after a row is picked, while the list is resized; a hand takes longer.
    await page.waitForTimeout(200);
    await box.press('Control+a');
    await box.pressSequentially('northwind');
    await box.press('Enter');
    await page.locator('.app-content.is-shown .rendered-search-result-title', { hasText: 'Northwind call notes' }).first().waitFor({ timeout: 30000 });
    assert.equal(await page.locator('.tss-modal').count(), 0);


    // A filter picked from the box's suggestions narrows the search: Images keeps only the image.
    await reload();
    await box.fill('images');
    await page.locator('.search-box-results-container-parent').getByText('Images', { exact: true }).first().click({ timeout: 30000 });
    await box.fill('atlas');
    // As a user sees the box's own list before asking for the search.
    await page.locator('.search-box-results-container-parent .rendered-search-result-title', { hasText: 'atlas-logo.png' }).first().waitFor({ timeout: 30000 });
    await box.press('Shift+Enter');
    const shown = page.locator('.app-content.is-shown .rendered-search-result-title');
    await shown.filter({ hasText: 'atlas-logo.png' }).waitFor({ timeout: 30000 });
    await page.waitForTimeout(1000);
    assert.deepEqual(await shown.allInnerTexts(), ['atlas-logo.png']);

    // The box's own list: a result picked with the keyboard (Down selects the last row, Enter opens it) opens the node.
    await box.fill('');
    // Enter acts on the list drawn for the whole word, so the row is picked once that list is there.
    const drawnAtlas = page.waitForResponse(r => r.url().includes('/api/search') && (r.request().postData() ?? '').includes('"Value":"atlas"'));
    await box.pressSequentially('atlas', { delay: 100 });
    await drawnAtlas;
    await page.waitForTimeout(150);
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

test('search: each facet shows once and a picked value narrows the hits; a saved filter loaded on a new search narrows it', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    const box = page.locator('input[placeholder="Type a filter or search..."]').first();
    const bar = page.locator('.app-content.is-shown .facets-bar');
    const titles = page.locator('.app-content.is-shown .rendered-search-result-title');
    const search = async words => {
      await page.waitForFunction(() => document.querySelectorAll('input[placeholder="Type a filter or search..."]').length === 1, null, { timeout: 60000 });
      await box.fill(words);
      await box.press('Enter');
      await bar.getByText('Type', { exact: true }).first().waitFor({ timeout: 30000 });
    };
    // Picks a value from a facet's list, then closes the list, which runs the search again.
    const pick = async (facet, value) => {
      await bar.getByText(facet, { exact: true }).first().click();
      await page.locator('.tss-tippy').getByText(value, { exact: true }).first().click();
      await page.mouse.click(250, 8);
    };

    await search('atlas');
    assert.equal(await bar.getByText('Type', { exact: true }).count(), 1);
    assert.equal(await bar.getByText('Content Type', { exact: true }).count(), 1);
    await pick('Content Type', 'image/png');
    await page.waitForFunction(() => [...document.querySelectorAll('.app-content.is-shown .rendered-search-result-title')].map(t => t.innerText).join() === 'atlas-logo.png', null, { timeout: 30000 });

    // A related organization is listed by its logo, named on hover; picked, it keeps the hits linked to it.
    await page.reload();
    await search('northwind');
    await bar.getByText('Organization', { exact: true }).click();
    await page.locator('.tss-tippy .facets-button:has([title="Northwind Traders"])').click();
    await page.mouse.click(250, 8);
    await page.waitForFunction(() => { const t = [...document.querySelectorAll('.app-content.is-shown .rendered-search-result-title')].map(t => t.innerText);
      return t.includes('Northwind renewal') && !t.includes('Northwind Traders'); }, null, { timeout: 30000 });

    await page.reload();
    await search('northwind');
    await pick('Type', 'Organization');
    await page.waitForFunction(() => [...document.querySelectorAll('.app-content.is-shown .rendered-search-result-title')].map(t => t.innerText).join() === 'Northwind Traders', null, { timeout: 30000 });
    await page.locator('button:has(i.fi-rr-filter)').first().click();
    await page.getByText('Save Filter', { exact: true }).click();
    await page.locator('input[placeholder="Give the filters a name"]').fill('Organizations only');
    await Promise.all([
      page.waitForResponse(r => r.url().includes('/search/facets/saved') && r.request().method() === 'POST'),
      page.getByText('Save', { exact: true }).click()]);

    await page.reload();
    await search('northwind');
    assert.ok((await titles.count()) > 1);
    await page.locator('button:has(i.fi-rr-filter)').first().click();
    await page.getByText('Load Filter', { exact: true }).click();
    await page.getByText('Organizations only', { exact: true }).click();
    await page.waitForFunction(() => [...document.querySelectorAll('.app-content.is-shown .rendered-search-result-title')].map(t => t.innerText).join() === 'Northwind Traders', null, { timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
