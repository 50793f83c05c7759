import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('contacts: the hub shows the seeded organizations and people, the people and organization views list them', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    const shown = page.locator('.app-content.is-shown');
    // The hub opens from the sidebar; it shows as many cards as fit: with room for all, every seeded one is visible.
    await page.getByText('Contacts', { exact: true }).first().click();
    await shown.locator('.organization-card', { hasText: 'Northwind Traders' }).waitFor({ timeout: 30000 });
    await shown.locator('.contact-card', { hasText: 'Jane Doe' }).waitFor({ timeout: 30000 });

    await page.evaluate(() => { location.hash = '#/contacts/people'; });
    await shown.locator('.contact-card', { hasText: 'Jane Doe' }).first().waitFor({ timeout: 30000 });
    assert.equal(await shown.locator('.contact-card', { hasText: 'Raj Patel' }).count(), 1);
    // "Hide contacts with no related data" (the default) leaves out the contacts nothing is linked to: the users' own
    // contacts are listed, as attendees of the seeded events.
    for (const name of ['Ada Admin', 'Uma User'])
      assert.equal(await shown.locator('.contact-card', { hasText: name }).count(), 1);
    assert.equal(await shown.locator('.contact-card', { hasText: 'Lena Fischer' }).count(), 0);

    await page.evaluate(() => { location.hash = '#/contacts/organizations'; });
    await shown.locator('.organization-card', { hasText: 'Contoso Labs' }).waitFor({ timeout: 30000 });
    // The source filter pop-up stays open while used: leaving out Outlook leaves the organization from Gmail.
    await shown.locator('button.space-command-icon-only').first().hover();
    await page.locator('.tss-tippy').getByText('Outlook', { exact: true }).last().click({ timeout: 30000 });
    await shown.locator('.organization-card', { hasText: 'Northwind Traders' }).waitFor({ state: 'detached', timeout: 30000 });
    await shown.locator('.organization-card', { hasText: 'Contoso Labs' }).waitFor({ timeout: 30000 });
    assert.equal(await shown.locator('.organization-card', { hasText: 'Northwind Traders' }).count(), 0);
    // With every source left out, none is listed.
    const searched = page.waitForResponse(r => r.url().includes('/api/search'));
    await page.locator('.tss-tippy').getByText('Gmail', { exact: true }).last().click();
    await searched;
    await page.waitForTimeout(1000);
    assert.equal(await shown.locator('.organization-card').count(), 0);

    // A person's Emails tab lists the emails, and Files the documents.
    await page.evaluate(() => { location.hash = '#/node/C0ntJ4n3D0e00000000001'; });
    const titles = shown.locator('.rendered-search-result-title');
    await titles.filter({ hasText: 'Kick-off meeting' }).first().waitFor({ timeout: 30000 });
    assert.equal(await titles.filter({ hasText: 'meeting-notes.txt' }).count(), 0);
    await shown.getByText('Files', { exact: true }).first().click();
    await titles.filter({ hasText: 'meeting-notes.txt' }).first().waitFor({ timeout: 30000 });
    assert.equal(await titles.filter({ hasText: 'Kick-off meeting' }).count(), 0);

    // "Show all contacts" in the preferences lists them.
    await page.evaluate(() => { location.hash = '#/preferences'; });
    await page.getByText('Hide contacts with no related data').first().click({ timeout: 30000 });
    await page.getByText('Show all contacts', { exact: true }).last().click();
    await page.waitForTimeout(1000);
    await page.evaluate(() => { location.hash = '#/contacts/people'; });
    await shown.locator('.contact-card', { hasText: 'Lena Fischer' }).waitFor({ timeout: 30000 });
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
