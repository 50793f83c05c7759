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

    // A PDF goes through the page's pdf.js viewer: its text is drawn, and finding in it counts matches, or says there are none.
    await page.goto(app.url + '#/node/F1l3R3p0rtPdf00000001a');
    await page.locator('.pdfViewer .textLayer', { hasText: 'Northwind revenue' }).first().waitFor({ timeout: 30000 });
    const find = page.locator('input[placeholder="Find in document..."]');
    await find.fill('revenue');
    await page.keyboard.press('Enter');
    await page.getByText('1 match', { exact: true }).waitFor({ timeout: 10000 });
    await find.fill('zebra');
    await page.keyboard.press('Enter');
    await page.getByText('no matches', { exact: true }).waitFor({ timeout: 10000 });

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

test('node view: one seeded node of each renderer opens with its name and content; audio and video play; an email shows its sender', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    const shown = page.locator('.app-content.is-shown');
    const views = [
      ['Abbr3v1at10nCSV000001a', 'Comma-separated values', 'CSV parsing guide'],
      ['T34mR3v13w3rs00000001a', 'Atlas reviewers', '1 member'],
      ['4l14sJD0e0000000000001', 'J. Doe', 'Jane Doe'],
      ['CrmD34lR3n3w4l0000001a', 'Negotiation', 'Northwind Traders'],
      ['CrmT4skC4llJ4n30000001', 'Ask Jane about the contract dates before the renewal.', 'Northwind renewal'],
      ['Cl1pT3xtCsvL1nk000001a', 'https://docs.example/csv', 'https://docs.example/csv'],
      ['C0ll3ct10nP4rs1ng0001a', 'Parsing reading list', 'CSV parsing guide'],
      ['3m41lB1ll1ngN0rthw1nd1', 'billing@northwind.example', 'Jane Doe - Kick-off meeting'],
      ['3xtN0t3C4llN0t3s0001a0', 'Renewal for twelve months; invoice to billing.', 'Northwind Traders'],
      ['1ssu3C0mm3nt000000001a', 'Reproduced with a 65-character password.', 'Issue'],
      ['1ssu3L4b3lBug00000001a', 'bug', 'Sign-in page rejects long passwords'],
      ['1ssu3Pr0j3ctATL000001a', 'ATL', 'Issues of the Atlas project.'],
      ['1ssu3Us3rR4j000000001a', 'raj.patel', 'Sign-in page rejects long passwords'],
      ['L1nkCsvSp3c0000000001a', 'CSV format specification', 'CSV format specification'],
      ['N0t3L4b3lPl4n00000001a', 'planning', 'Ask Jane about the contract dates.'],
      ['N0t1f1c4t10nR3v13w001a', 'Parser review moved', 'The parser review moved to'],
      ['R3p0Atl4sP4rs3r000001a', 'atlas-parser', 'Sign-in page rejects long passwords'],
      ['T1ck3tC0mm3nt00000001a', 'Re: November invoice missing', 'We sent the invoice again, attached.'],
      ['T1ck3tInv01c300000001a', 'Northwind did not get the November invoice.', 'Raj Patel'],
      ['T0k3nN0rthw1nd000001a0', 'Northwind', 'Parsed Document'],
      ['M3ss4g3R3ply000000001a', 'Friday works for me, see you there.', 'Jane Doe'],
      ['Sp4c3Pr0j3ctAtl4s0001a', 'Project Atlas', 'quarterly-report.pdf'],
      ['F1l3C0nf1gJs0n000001a0', 'parser-config.json', '"delimiter"'],
      ['F1l3D4t4B1n0000000001a', 'atlas-data.bin', 'No preview available for this type of file (application/octet-stream).'],
      ['F1l3V01c3N0t3W4v0001a0', 'voice-note.wav', 'Friday works for the parser review.'],
      ['F1l3D3m0W3bm000000001a', 'parser-demo.webm', 'parser-demo.webm'],
      ['F1l3M33t1ngEml0000001a', 'Jane Doe - Kick-off meeting', 'Northwind billing'],
    ];
    for (const [uid, name, content] of views) {
      await page.evaluate(u => { location.hash = '#/node/' + u; }, uid);
      for (const text of [name, content]) await shown.getByText(text).first().waitFor({ timeout: 30000 });
    }
    // The email's sender is named from the contact the email was sent by, the name drawn whole.
    await page.waitForFunction(() => /From:\s*Jane Doe/.test(document.querySelector('.app-content.is-shown').innerText), null, { timeout: 30000 });
    assert.ok(await shown.locator('.contact-card-small').getByText('Jane Doe').evaluate(e => e.scrollWidth <= e.clientWidth));

    await page.evaluate(() => { location.hash = '#/node/F1l3W3lc0m3Html00001a0'; });
    await shown.frameLocator('iframe').getByText('Welcome to Atlas').first().waitFor({ timeout: 30000 });

    // The seeded audio and video play to their end (the audio from its transcript's play button).
    for (const [uid, tag] of [['F1l3V01c3N0t3W4v0001a0', 'audio'], ['F1l3D3m0W3bm000000001a', 'video']]) {
      await page.evaluate(u => { location.hash = '#/node/' + u; }, uid);
      await shown.locator(tag).waitFor({ state: 'attached', timeout: 30000 });
      if (tag === 'audio') await shown.locator('button:has(.fa-play)').first().click();
      else await shown.locator(tag).evaluate(v => { v.muted = true; return v.play(); });
      await shown.locator(tag).evaluate(m => new Promise((ok, fail) => { if (m.ended) ok(); m.onended = ok; m.onerror = fail; setTimeout(fail, 10000); }));
    }
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});

test('node view: a reply to a chat message opens from its replies button; comments are added there with the button and with Enter, an empty one is refused, Enter pressed twice posts once', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'user', 'user-password');
    await page.goto(app.url + '#/node/M3ss4g3F1rst000000001a');
    await page.locator('.message-footer button', { hasText: '1' }).first().click({ timeout: 30000 });
    const modal = page.locator('.tss-modal');
    await modal.getByText('Friday works for me, see you there.').first().waitFor({ timeout: 30000 });
    await modal.locator('button:has(i.fi-rr-comment-alt)').click();
    const box = page.locator('textarea[placeholder="Write a comment..."]');
    const send = page.locator('button').filter({ hasText: /^\s*Comment\s*$/ });
    await box.waitFor({ timeout: 30000 });
    assert.ok(await send.isDisabled());
    const posts = [];
    page.on('request', r => { if (r.method() === 'POST' && r.url().includes('/api/comments/')) posts.push(JSON.parse(r.postData())); });
    // Enter follows the button: the empty box posts nothing, and Enter pressed again while the post is held adds nothing.
    await box.press('Enter');
    let release;
    const held = new Promise(r => { release = r; });
    await page.route('**/api/comments/**', async route => { await held; await route.continue(); });
    await box.fill('A note sent with Enter');
    await box.press('Enter');
    await box.press('Enter');
    release();
    await page.getByText('A note sent with Enter').first().waitFor({ timeout: 30000 });
    await page.unrouteAll();
    for (const text of ['First note on the thread', 'Second note on the thread']) {
      await box.fill(text);
      await send.click();
      await page.getByText(text).first().waitFor({ timeout: 30000 });
    }
    assert.ok(await send.isDisabled());
    assert.deepEqual(posts, ['A note sent with Enter', 'First note on the thread', 'Second note on the thread']);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
