import { test } from 'node:test';
import assert from 'node:assert/strict';
import { start, openSignedIn } from './helpers.mjs';

test('contacts: the people view lists the seeded contacts', async () => {
  const app = await start();
  const { page } = app;
  try {
    await openSignedIn(app, 'admin', 'admin-password');
    await page.evaluate(() => { location.hash = '#/contacts/people'; });
    await page.locator('.contact-card', { hasText: 'Jane Doe' }).first().waitFor({ timeout: 30000 });
    assert.equal(await page.locator('.contact-card', { hasText: 'Raj Patel' }).count(), 1);
    assert.deepEqual(app.errors, []);
  } finally {
    await app.stop();
  }
});
