// Starts the workspace server stand-in on a free port and a headless Chromium for the tests.
import { spawn } from 'node:child_process';
import { createServer } from 'node:net';
import { fileURLToPath } from 'node:url';
import path from 'node:path';
import { chromium } from 'playwright-core';

const root = path.resolve(path.dirname(fileURLToPath(import.meta.url)), '..');

function freePort() {
  return new Promise((resolve, reject) => {
    const s = createServer();
    s.listen(0, '127.0.0.1', () => { const { port } = s.address(); s.close(() => resolve(port)); });
    s.on('error', reject);
  });
}

// Extra server arguments (e.g. ['--OOBECompleted', 'false']) follow the port.
export async function start(serverArgs = []) {
  const port = await freePort();
  const dir = path.join(root, 'stubs/WorkspaceServer');
  const server = spawn('dotnet', ['bin/Debug/net10.0/WorkspaceServer.dll', '--Port', String(port), ...serverArgs], { cwd: dir, stdio: ['ignore', 'pipe', 'inherit'] });
  let output = '';
  server.stdout.on('data', d => { output += d; });
  await new Promise((resolve, reject) => {
    server.stdout.on('data', d => { if (String(d).includes(`127.0.0.1:${port}`)) resolve(); });
    server.on('exit', code => reject(new Error(`server exited ${code}`)));
  });
  const browser = await chromium.launch({
    executablePath: '/usr/bin/chromium',
    args: ['--no-sandbox', '--disable-gpu', '--disable-quic', '--disable-background-networking', '--disable-component-update', '--disable-sync'],
  });
  const page = await browser.newPage();
  const errors = [];
  page.on('pageerror', e => errors.push(String(e)));
  const url = `http://127.0.0.1:${port}/`;
  return {
    page, url, errors,
    // What the server wrote so far (e.g. the mails it "sends").
    serverOutput: () => output,
    async stop() { await browser.close(); server.kill(); },
  };
}

// Signs in through the sign-in screen with a seeded user.
export async function signIn(page, user, password) {
  await page.locator('.signin-email input, input.signin-email').first().fill(user);
  await page.locator('.signin-password input, input.signin-password').first().fill(password);
  await page.getByText('Sign In', { exact: true }).first().click();
}

// Opens the page, signs in from the sign-in screen and waits for the home view.
export async function openSignedIn(app, user, password) {
  await app.page.goto(app.url);
  await app.page.locator('.signin-email').first().waitFor({ timeout: 60000 });
  await signIn(app.page, user, password);
  await app.page.getByText('Favorites').first().waitFor({ timeout: 30000 });
}
